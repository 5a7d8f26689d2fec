/*
 * Exposes the public instance properties of any object as a list of entries holding name, type and
 * value, each value read through reflection. When the object implements INotifyPropertyChanged,
 * its change events refresh the matching entry, or every entry when the event carries no property
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Ellemex.Recode.Helper;


namespace Ellemex.Recode.ViewModels
{
    public class ObjectPropertiesVM : NotifyPropertyBase
    {
        public ObjectPropertiesVM(object obj)
        {
            // Walks from the runtime type up through its base types. GetProperties also returns
            // inherited public properties, so a name that is already present is skipped; each name
            // appears once, with the type where it was first met.
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!_properties.ContainsKey(pi.Name))
                    {
                        _properties.Add(pi.Name, new ObjectProperty(obj, type, pi));
                    }
                }
            }

            var iNotifyPropertyChanged = obj as INotifyPropertyChanged;
            if (iNotifyPropertyChanged != null)
            {
                iNotifyPropertyChanged.PropertyChanged += OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ObjectProperty property;
            // A null or empty property name refreshes all entries. Names with no matching entry
            // are ignored.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (ObjectProperty p in _properties.Values)
                {
                    p.UpdateValue();
                }
            }
            else if (_properties.TryGetValue(e.PropertyName, out property))
            {
                property.UpdateValue();
            }
        }

        private readonly Dictionary<String, ObjectProperty> _properties = new Dictionary<string, ObjectProperty>();

        public IEnumerable<ObjectProperty> Properties
        {
            get { return _properties.Values; }
        }
    }

    public class ObjectProperty : NotifyPropertyBase
    {
        private object _item;
        private PropertyInfo _propertyInfo;
        private object _value;

        public ObjectProperty(object item, Type type, PropertyInfo propertyInfo)
        {
            _item = item;
            _propertyInfo = propertyInfo;
            Name = propertyInfo.Name;
            Type = type;
            UpdateValue();
        }

        public void UpdateValue()
        {
            try
            {
                // The getter can throw, for example on an indexer property that GetValue cannot
                // read without index arguments. The exception itself then becomes the shown value.
                Value = _propertyInfo.GetValue(_item, null);
            }
            catch (Exception ex)
            {
                Value = ex;
            }
        }

        public Type Type { get; protected set; }

        public String Name { get; protected set; }

        public object Value
        {
            get { return _value; }
            set
            {
                // Raises the change on every update, even when the value read is the same.
                _value = value;
                ReportPropertyChanged("Value");
            }
        }
    }
}
