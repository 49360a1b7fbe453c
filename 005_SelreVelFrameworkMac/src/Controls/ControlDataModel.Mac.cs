using System.Runtime.Serialization;

namespace SelreVel.Controls
{
    /// <summary>
    /// Abstract class for providing the object model for Aspen UI Controls.  Used for when controls
    /// serialize, there are two categories or serialization:
    ///  1. For data edited at design time, typically the properties in the control.
    ///  2. For data edited at run time, typically user data, such as a control showing a scenario of files,
    ///   such as a list of filenames.
    ///   
    /// This class designed the container for the data. The contol designer will define what the control can
    /// do, such as if it is resizeable. Typpically, design data is defined in the control model, and
    /// the run-time is defined in the control datamodel.
    /// </summary>
    [DataContract]
    public abstract class ControlDataModel
    {
        /// <summary>
        /// The constructor is protected, so only derived models are created. DataContract
        /// deserialization does not run constructors, so setup placed here is skipped for
        /// deserialized instances.
        /// </summary>
        protected ControlDataModel()
        {

        }
    }
}
