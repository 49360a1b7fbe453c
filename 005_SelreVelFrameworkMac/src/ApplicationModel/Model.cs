using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelreVel.ApplicationModel
{
    /// <summary>
    /// Base of the data models (trend lines, study parameters and lines, chart expressions):
    /// tells its listeners when one of its properties changes.
    /// </summary>
    [DataContract]
    public abstract class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means a listener that unsubscribes on another thread
            // between the check and the call cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
