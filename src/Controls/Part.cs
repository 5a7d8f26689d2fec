/*
 * Part<T> pairs a typed data value with a display string and raises PropertyChanged whenever
 * either stored value actually changes. Each change is reported under both the internal and the
 * public property name. Derived classes decide how DataValue and DisplayValue map onto the two
 * stored fields. StringPart keeps them identical, so setting either one updates both.
 */
using System.ComponentModel;

namespace Ellemex.Recode.Controls
{
    public abstract class Part<T> : INotifyPropertyChanged
    {
        private T internalDataValue;
        private string internalDisplayValue;

        /// <summary>
        /// Gets or sets the DataValue.
        /// </summary>
        public abstract T DataValue { get; set; } 

        /// <summary>
        /// Gets or sets the DisplayValue that represents this instance in the UI.
        /// </summary>
        public abstract string DisplayValue { get; set; }

        protected T InternalDataValue
        {
            get { return internalDataValue; }
            set
            {
                // Equal values return early, so no event fires; object.Equals also treats two
                // nulls as equal.
                if (Equals(internalDataValue, value))
                    return;

                internalDataValue = value;
                ReportPropertiesChanged("InternalDataValue", "DataValue");
            }
        }
        protected string InternalDisplayValue
        {
            get { return internalDisplayValue; }
            set
            {
                if (Equals(internalDisplayValue, value))
                    return;
                internalDisplayValue = value;
                ReportPropertiesChanged("InternalDisplayValue", "DisplayValue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one event per name, in the given order; a null array does nothing, and the
        /// handler is copied first so it can't change mid-loop.
        /// </summary>
        protected void ReportPropertiesChanged(params string[] properties)
        {
            if (properties == null)
                return;

            var handler = PropertyChanged;
            if (handler != null)
                foreach (var property in properties)
                    handler(this, new PropertyChangedEventArgs(property));
        }
    }

    public sealed class StringPart : Part<string>
    {
        public StringPart(string value)
        {
            DataValue = value;
        }

        public override string DataValue
        {
            get
            {
                return InternalDataValue;
            }
            set
            {
                // The data field is set first, then the display field with the same value; each
                // raises its own two notifications only if it changed, so a new string yields four
                // events.
                InternalDisplayValue = InternalDataValue = value;
            }
        }

        public override string DisplayValue
        {
            get
            {
                return InternalDisplayValue;
            }
            set
            {
                InternalDisplayValue = InternalDataValue = value;
            }
        }
    }
}
