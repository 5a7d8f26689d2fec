// Stand-in for the maker's WPF application framework (application base); not the real library.
using System.Windows;

namespace Ellemex.Framework.Wpf
{
    /// <summary>
    /// Base class of the maker's WPF applications.
    /// </summary>
    public class EllemexApplication : Application
    {
        /// <summary>The running application, or null when it is not an EllemexApplication.</summary>
        public static EllemexApplication CurrentApp
        {
            get { return Current as EllemexApplication; }
        }
    }
}
