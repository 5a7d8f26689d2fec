// Called from static constructors of views and controls. When such a class is created by the XAML designer
// there is no running program, so an Application is provided for the resource lookups the class makes.
using System.ComponentModel;
using System.Windows;

namespace Ellemex.Recode.CommonContracts
{
    public static class DesignerSupport
    {
        public static void Initialize()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()) && Application.Current == null)
            {
                new Application();
            }
        }
    }
}
