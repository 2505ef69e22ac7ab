/*
 * Base class that raises PropertyChanged for bound properties. Setters call SetProperty, which
 * stores the value and notifies only when it differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quavilor.Helper
{
    public class PropertyNotifier : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals also copes with a null storage value. Equal values leave storage
            // untouched and raise nothing.
            if (object.Equals(storage, value))
                return false;

            storage = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
