// Base of the view models that are WPF dependency objects: property-change notification for bindings and
// the job stack, of which the program has exactly one (made on first use, normally on the UI thread).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Ellemex.Recode.Helper.JobProcessing;

namespace Ellemex.Recode.ViewModels
{
    public abstract class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        private static readonly Lazy<RecodeJobStack> SharedJobStack = new Lazy<RecodeJobStack>(() => new RecodeJobStack());

        public event PropertyChangedEventHandler PropertyChanged;

        public RecodeJobStack JobStack
        {
            get { return SharedJobStack.Value; }
        }

        public void ReportPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reports the property named by the expression, e.g. ReportPropertyChanged(() => Title).
        /// </summary>
        protected void ReportPropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            ReportPropertyChanged(member != null ? member.Member.Name : string.Empty);
        }

        /// <summary>
        /// An empty property name makes bindings re-read every property.
        /// </summary>
        public void ReportAllPropertiesChanged()
        {
            ReportPropertyChanged(string.Empty);
        }
    }
}
