// Stand-in for the maker's UI control library (Nfx.UXLibrary: the base window of the dialogs); not the real library.
using System.Windows;

namespace Ellemex.Framework.UXLibrary.Controls
{
    /// <summary>
    /// A small dialog window sized to its content, centred on its owner and kept off the task bar.
    /// Used as the XAML root of the program's dialogs.
    /// </summary>
    public class ToolWindow : Window
    {
        public ToolWindow()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
