/*
 * Holds the Tirone method, default MidpointAndMean, and the period, default 55. Neither is
 * validated, and the label shows only the period.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies {

	[DataContract] public class TironeParameters : StudyParameters {

        #region Variables

		TironeMethod method = TironeMethod.MidpointAndMean;
		int period = 55;

        #endregion

        #region Constructors

		public TironeParameters() { }

		/// <summary>
		/// Lets a study choose its starting method. The parameterless constructor keeps
		/// MidpointAndMean.
		/// </summary>
		public TironeParameters(TironeMethod method) {
			this.method = method;
		}

        #endregion

        #region Properties

		[ DataMember ] public TironeMethod Method {
			get { return method; }
			set { method = value; }
		}

		[ DataMember ] public int Period {
			get { return period; }
			set { period = value; }
		}

		public override string GetParamValueLabel() {
			return period.ToString();
		}
        #endregion
    }
}
