// Stand-in for the maker's UI control library (Nfx.UXLibrary: caption bar of a borderless window); not the real library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Ellemex.Framework.UXLibrary.Controls
{
    /// <summary>
    /// Caption bar of a window without a system frame: shows the window title and the
    /// minimize, maximize/restore and close buttons.
    /// </summary>
    public class WindowHeader : DockPanel
    {
        private readonly TextBlock _title = new TextBlock { Margin = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };

        public WindowHeader()
        {
            Background = Brushes.Transparent;
            AddButton("\u2715", w => w.Close());
            AddButton("\u25A1", w => w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
            AddButton("\u2013", w => w.WindowState = WindowState.Minimized);
            Children.Add(_title);

            Loaded += (sender, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    _title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = window });
                }
            };
        }

        private void AddButton(string glyph, Action<Window> action)
        {
            var button = new Button { Content = glyph, Width = 32, Focusable = false };
            SetDock(button, Dock.Right);
            button.Click += (sender, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    action(window);
                }
            };
            Children.Add(button);
        }
    }
}
