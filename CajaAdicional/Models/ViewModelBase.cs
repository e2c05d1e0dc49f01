/*
 * Base class that gives derived models a RaisePropertyChanged helper, which does nothing when no
 * handler is subscribed.
 */
using System.ComponentModel;

namespace CajaAdicional.Models
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
