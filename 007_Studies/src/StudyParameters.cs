/*
 * Abstract base for a study's settings, with change notification from Model. Derived classes
 * supply the short value label that ParamValLabel returns and may override Delay, Ahead and
 * GapFill; of the members here, only GapFill is marked for serialization.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;

namespace SelreVel.Studies
{
    [DataContract]
    public abstract class StudyParameters : Model
    {
        private bool gapFill;
        private bool autoPeriod;

        public abstract string GetParamValueLabel();

        public string ParamValLabel  { get { return GetParamValueLabel();} }

        public bool AutoPeriod
        {
            get
            {
                return autoPeriod;
            }
            set
            {
                autoPeriod = value;
            }
        }

		/// <summary>
		/// Both Delay and Ahead return 0 unless a derived class overrides them.
		/// </summary>
		[Browsable(false)]
		public virtual int Delay
		{
			get
			{
				return 0;
			}
        }

        [Browsable(false)]
        public virtual int Ahead
        {
            get
            {
                return 0;
            }
        }

        [DataMember]
        [Browsable(true)]
        public virtual bool GapFill
        {
            get
            {
                return gapFill;
            }
            set
            {
                gapFill = value;
            }
        }

        /// <summary>
        /// Shallow copy: reference-typed fields added by a derived class are shared with the
        /// original.
        /// </summary>
        public virtual StudyParameters Clone()
        {
            return (StudyParameters)MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public virtual string ToParmString()
        {
            return string.Empty;
        }

    }
}
