/*
 * Extends mComboItem with change notification for its owner and select flags, and with a
 * reflection-based Copy. Setting either flag stores the value and then raises PropertyChanged
 * through the overridable RaisePropertyChanged. Copy pulls same-named public members from any
 * object into this one.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace CajaAdicional.Models
{
    public class mComboItemBox : mComboItem, INotifyPropertyChanged
    {
        public virtual void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is read into a local first, so an unsubscribe between the null test and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        
       
        /// <summary>
        /// Matches members by name only, copying public fields first and then public properties
        /// through their setters, so owner and select raise notifications here. A null source
        /// leaves the object unchanged.
        /// </summary>
        public void Copy(object src)
        {
            if (src == null)
                return;
            Type sType = src.GetType();
            Type dType = this.GetType();
            foreach (FieldInfo o in sType.GetFields())
            {
                FieldInfo d = dType.GetField(o.Name);
                if (d != null)
                    d.SetValue(this, o.GetValue(src));
            }
            foreach (PropertyInfo o in sType.GetProperties())
            {
                PropertyInfo d = dType.GetProperty(o.Name);
                if (d != null)
                    d.SetValue(this, o.GetValue(src, null), null);
            }
        }

        private int _owner;
        public int owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
                RaisePropertyChanged("owner");
            }
        }
        private bool _select;
        public bool select
        {
            get
            {
                return _select; 
            }
            set
            {
                _select = value;
                RaisePropertyChanged("select");
            }
        }
    }
}
