/*
 * Holds the serialized box size, plotting method and reversal count for a point-and-figure study,
 * starting from defaults on BarWidthVal.
 */
using SelreVel.Core.API.TSC;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
    public class PointAndFigureParameters : StudyParameters
    {
        private decimal boxSize = BarWidthVal.DefaultBoxSize;
        private BarWidthVal.PointAndFigureMethod method = BarWidthVal.DefaultPFMethod;
        private int reversal = BarWidthVal.DefaultReversal;

        #region Public Properties
        /// <summary>
        /// A size of zero or less is ignored, so the earlier value stays.
        /// </summary>
        [DataMember]
        public decimal BoxSize { get { return boxSize; } set { if (value > 0) boxSize = value; } }
        [DataMember]
        public BarWidthVal.PointAndFigureMethod Method { get { return method; } set { method = value; } }
        /// <summary>
        /// Likewise, a reversal of zero or less is ignored.
        /// </summary>
        [DataMember]
        public int Reversal { get { return reversal; } set { if (value > 0) reversal = value; } }
        #endregion

        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
