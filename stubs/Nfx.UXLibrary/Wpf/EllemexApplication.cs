// Stand-in for the maker's WPF application framework (application base, F1 help); not the real library.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Ellemex.Framework.Wpf
{
    /// <summary>
    /// Base class of the maker's WPF applications. F1 (ApplicationCommands.Help) in any of the application's
    /// windows opens the help page shipped beside the program.
    /// </summary>
    public class EllemexApplication : Application
    {
        /// <summary>The help page, in the program's folder.</summary>
        private const string HelpFileName = "Help.html";

        static EllemexApplication()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help, OnHelp));
        }

        /// <summary>The running application, or null when it is not an EllemexApplication.</summary>
        public static EllemexApplication CurrentApp
        {
            get { return Current as EllemexApplication; }
        }

        private static void OnHelp(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelpFileName));
        }
    }
}
