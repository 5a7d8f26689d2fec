// Base of the plain (non-WPF-object) view models and items: property-change notification for bindings.
using System.Collections.Generic;
using System.ComponentModel;

namespace Ellemex.Recode.Helper
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void ReportPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the value and reports the property, but only when the value differs from the stored one.
        /// </summary>
        protected bool UpdateNotifyableProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            ReportPropertyChanged(propertyName);
            return true;
        }
    }
}
