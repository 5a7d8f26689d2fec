/*
 * Shows a tool window that promotes another program, lets the user open a web link from it, and
 * stores a "do not show again" choice in the options. The constructor binds the window to itself,
 * shows the stored choice in the checkbox, and parents the window to the main window. On Loaded, a
 * localized message is split around its "{0}" placeholder into three bound properties, and the
 * middle part is set to a fixed product name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Interaction logic for D2DAdvertisementDlg.xaml
    /// </summary>
    public partial class D2DAdvertisementDlg : Ellemex.Framework.UXLibrary.Controls.ToolWindow
    {
        public D2DAdvertisementDlg()
        {
            // The DataContext is set before InitializeComponent, so that the XAML bindings to the
            // MessagePart properties resolve against this window.
            DataContext = this;
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            checkDoNotShowAgain.IsChecked = Locator.Options.Warnings.DoNotShowProductAdvertisement;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            WebLinkHelper.OpenWebLink(Ellemex.License.WebLinkId.ForWindows_WithDisc_AdDialog);
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, not just this text block, so it
            // must be cleared again on MouseLeave.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Setting it to null restores normal cursor handling. Without this, the hand cursor
            // would stay everywhere after the pointer leaves.
            Mouse.OverrideCursor = null;
        }

        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, "Try {0} today" gives part 1 "Try " and part 3 " today". If the text
            // has no placeholder, parts 1 and 3 keep their previous values.
            string message = StringLoader.Load("idsD2DAdDlgMessagePart1");
 			string stringtoreplace = "{0}";
 			int pos = message.IndexOf(stringtoreplace);
 			if (pos >= 0)
 			{
 				MessagePart1 = message.Substring(0, pos);
 				MessagePart3 = message.Substring(pos + stringtoreplace.Length);
 			}
           MessagePart2 = "Ellemex Disc to Device";
            Title = App.Current.Name;
        }

        public string MessagePart1
        {
            get { return (string)(GetValue(MessagePart1Property)); }
            set { SetValue(MessagePart1Property, value); }
        }

        public string MessagePart2
        {
            get { return (string)(GetValue(MessagePart2Property)); }
            set { SetValue(MessagePart2Property, value); }
        }

        public string MessagePart3
        {
            get { return (string)(GetValue(MessagePart3Property)); }
            set { SetValue(MessagePart3Property, value); }
        }
        /// <summary>
        /// These are registered without metadata, so each part defaults to null until Loaded sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty MessagePart1Property = DependencyProperty.Register("MessagePart1", typeof(string), typeof(D2DAdvertisementDlg));
        public static readonly DependencyProperty MessagePart2Property = DependencyProperty.Register("MessagePart2", typeof(string), typeof(D2DAdvertisementDlg));
        public static readonly DependencyProperty MessagePart3Property = DependencyProperty.Register("MessagePart3", typeof(string), typeof(D2DAdvertisementDlg));

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // This writes the checkbox state straight into the shared options, so later checks of
            // the flag see the user's choice.
            Locator.Options.Warnings.DoNotShowProductAdvertisement = checkDoNotShowAgain.IsChecked.Value;
        }
    }
}
