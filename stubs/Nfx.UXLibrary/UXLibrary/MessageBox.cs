// Stand-in for the maker's UI control library (Nfx.UXLibrary: message box); not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Ellemex.Framework.UXLibrary.Dialogs;

namespace Ellemex.Framework.UXLibrary
{
    /// <summary>
    /// A plain modal WPF message box. Show() returns the button the user chose; closing the box
    /// otherwise counts as Cancel (or No, or the last button when neither is shown).
    /// </summary>
    public class MessageBox
    {
        private readonly string _message;
        private readonly string _caption;

        public MessageBox(string message, string caption)
        {
            _message = message;
            _caption = caption;
            Buttons = new[] { PredefinedButtonId.OkButton };
            DefaultButton = PredefinedButtonId.OkButton;
        }

        public IEnumerable<PredefinedButtonId> Buttons { get; set; }

        public PredefinedButtonId DefaultButton { get; set; }

        public ImageSource Icon { get; set; }

        public Window Owner { get; set; }

        public Dialogs.NeverShowThisAgain NeverShowThisAgain { get; set; }

        public static PredefinedButtonId Show(string message, string caption, Window owner = null)
        {
            return new MessageBox(message, caption) { Owner = owner }.Show();
        }

        public PredefinedButtonId Show()
        {
            var buttons = (Buttons ?? Enumerable.Empty<PredefinedButtonId>()).Distinct().ToList();
            if (buttons.Count == 0)
            {
                buttons.Add(PredefinedButtonId.OkButton);
            }

            var escape = buttons.Contains(PredefinedButtonId.CancelButton) ? PredefinedButtonId.CancelButton
                : buttons.Contains(PredefinedButtonId.NoButton) ? PredefinedButtonId.NoButton
                : buttons[buttons.Count - 1];
            var result = escape;

            var window = new Window
            {
                Title = _caption ?? string.Empty,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (Owner != null && new WindowInteropHelper(Owner).Handle != IntPtr.Zero)
            {
                window.Owner = Owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var root = new DockPanel { Margin = new Thickness(16) };

            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
            Button defaultButton = null;
            foreach (var id in buttons)
            {
                var chosen = id;
                var button = new Button
                {
                    Content = ButtonText(id),
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    IsDefault = id == DefaultButton,
                    IsCancel = id == escape
                };
                button.Click += (sender, e) =>
                {
                    result = chosen;
                    window.Close();
                };
                if (button.IsDefault)
                {
                    defaultButton = button;
                }
                buttonPanel.Children.Add(button);
            }
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            root.Children.Add(buttonPanel);

            CheckBox neverShowAgain = null;
            if (NeverShowThisAgain != null)
            {
                neverShowAgain = new CheckBox { Content = "Do not show this message again", IsChecked = NeverShowThisAgain.Value, Margin = new Thickness(0, 12, 0, 0) };
                DockPanel.SetDock(neverShowAgain, Dock.Bottom);
                root.Children.Add(neverShowAgain);
            }

            if (Icon != null)
            {
                var image = new Image { Source = Icon, Width = 48, Height = 48, Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(image, Dock.Left);
                root.Children.Add(image);
            }

            root.Children.Add(new TextBlock { Text = _message ?? string.Empty, TextWrapping = TextWrapping.Wrap, MaxWidth = 440 });
            window.Content = root;
            window.Loaded += (sender, e) => defaultButton?.Focus();

            window.ShowDialog();

            if (neverShowAgain != null)
            {
                NeverShowThisAgain.Value = neverShowAgain.IsChecked == true;
            }

            return result;
        }

        private static string ButtonText(PredefinedButtonId id)
        {
            switch (id)
            {
                case PredefinedButtonId.CancelButton:
                    return "Cancel";
                case PredefinedButtonId.YesButton:
                    return "Yes";
                case PredefinedButtonId.NoButton:
                    return "No";
                default:
                    return "OK";
            }
        }
    }
}
