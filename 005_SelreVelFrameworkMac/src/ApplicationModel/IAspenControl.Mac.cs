using System;

namespace SelreVel.ApplicationModel
{
    /// <summary>
    /// The model is exchanged as a plain Object, so no type check happens at this level.
    /// </summary>
    public interface IAspenControl
    {
        Object Model { set; get; }

        /// <summary>
        /// Gets the type of this control.
        /// </summary>
        /// <returns>The type of this control.</returns>
        Type ModelType { get; }
    }
}
