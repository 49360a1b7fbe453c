using System;
using System.Runtime.Serialization;
using SelreVel.Studies;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
    /// <summary>
    /// Represents a Positive Directional Movement Index Study
    /// </summary>
    [DataContract]
    public class DirectionalMovementPositiveIndex : Study
    {
        /// <summary>
        /// The inner study computes both DI lines. Only its positive line is exposed here.
        /// </summary>
        private DirectionalMovementIndex _di;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DirectionalMovementPositiveIndex()
        {
            Parameters = new DirectionalMovementParameters();

            DefaultScale = AspenScale.AspenScaleDecimal2;
            _di = new DirectionalMovementIndex();
            // This is the same StudyLine object as _di.Positive, so styling applies to both.
            Lines.Add(_di.Positive);
        }



        /// <summary>
        /// Calculates <see cref="DirectionalMovementIndex"/> value based on the Cache and Parameters.
        /// </summary>
        /// <param name="cache">Cache of data values used to calculate the study.</param>
        public override void Calculate(StudyCache cache)
        {
            // _di is not a data member and deserialization skips the constructor, so it can be
            // null here.
            if (_di == null)
            {
                _di = new DirectionalMovementIndex();
            }

            // The inner study uses this study's parameter object by reference.
            _di.Parameters = Parameters;
            _di.Calculate(cache);
            // This is needed when _di was recreated, because Lines[0] then no longer is its
            // Positive line.
            Lines[0].DataArray = _di.Positive.DataArray;
        }
    }
}
