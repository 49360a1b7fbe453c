/*
 * Holds one serializable limit setting, default 3, and reports a fixed one-bar delay. Its label
 * text is just the limit value.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies {
	[DataContract] public class SwingIndexParameters : StudyParameters {

        #region Variables

        double limit = 3;

        #endregion

        #region Script Methods

		[ DataMember ] public double Limit {
			get { return limit; }
			set { limit = value; }
		}

		public override int Delay {
			get { return 1; }
		}

		public override string GetParamValueLabel() {
			return Limit.ToString();
		}

        #endregion
    }

}
