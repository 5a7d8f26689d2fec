/*
 * Shows the application's message dialogs by handing each one to the application dispatcher
 * through DispatcherHelper.InvokeAccessAction. Every method uses the current application's main
 * window as owner when no Parent is given. The Yes/No and OK/Cancel variants return true only for
 * Yes or OK. The variants taking a ref flag skip the dialog entirely once that flag is true, and
 * they store the dialog's never-show-again checkbox state only when the user confirms.
 */
using Ellemex.Framework.UXLibrary.Dialogs;
using Ellemex.Recode.Resources;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Ellemex.Recode.Helper
{
    class RecodeMessageBox
    {
        /// <summary>
        /// Plain informational dialog with no return value, so the caller cannot tell how it was
        /// closed.
        /// </summary>
        public static void Show(String message, String caption, Window Parent = null)
        {
            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var parentWin = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                Framework.UXLibrary.MessageBox.Show(message, caption, parentWin);
            });
        }


        /// <summary>
        /// Builds the dialog instance itself so it can attach a warning icon, loaded through a pack
        /// URI from the RecodeCore assembly's resources.
        /// </summary>
        public static void ShowWarningDialog(String message, String caption, Window Parent = null)
        {
            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var parentWin = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                Framework.UXLibrary.MessageBox messageBox = new Framework.UXLibrary.MessageBox(message, caption)
                {
                    Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/Dialog_Warning_48x48.png")),
                    Owner = parentWin
                };

                messageBox.Show();

            });
        }

        /// <summary>
        /// Treats both arguments as resource keys and resolves them with StringLoader.Load inside
        /// the dispatcher action before showing the dialog.
        /// </summary>
        public static void ShowLocalized(String messageKey, String captionKey, Window Parent = null)
        {
            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var parentWin = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;

                Framework.UXLibrary.MessageBox.Show(StringLoader.Load(messageKey), StringLoader.Load(captionKey), parentWin);
            });
        }

        /// <summary>
        /// defButton only picks which button starts as the default; the buttons shown are always
        /// Yes and No.
        /// </summary>
        public static bool ShowYesNo(String message, String caption, PredefinedButtonId defButton = PredefinedButtonId.NoButton, Window Parent = null)
        {
            bool ret = false;

            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var messageBox = new Framework.UXLibrary.MessageBox(message, caption);
                messageBox.Buttons = new PredefinedButtonId[] { PredefinedButtonId.YesButton, PredefinedButtonId.NoButton };
                messageBox.DefaultButton = defButton;
                messageBox.Owner = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                // ret is set inside the delegate and read after InvokeAccessAction returns, so the
                // answer depends on the delegate having run by then; if it has not, false is
                // returned, the same as a No.
                ret = (messageBox.Show() == PredefinedButtonId.YesButton);
            });

            return ret;
        }

        /// <summary>
        /// Once neverShowAgainProperty is true, the method returns true without any dialog, so an
        /// earlier suppressed prompt counts as a standing Yes.
        /// </summary>
        public static bool ShowYesNo(String message, String caption, ref bool neverShowAgainProperty, Window Parent = null)
        {
            if (neverShowAgainProperty == true)
                return true;

            // The ref parameter is copied to a local because C# does not let an anonymous method
            // capture a ref parameter; the checkbox callbacks read and write this copy instead.
            bool neverShowAgain = neverShowAgainProperty;
            bool ret = false;

            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var messageBox = new Framework.UXLibrary.MessageBox(message, caption);
                messageBox.Buttons = new PredefinedButtonId[] { PredefinedButtonId.YesButton, PredefinedButtonId.NoButton };
                messageBox.DefaultButton = PredefinedButtonId.NoButton;
                messageBox.NeverShowThisAgain = Framework.UXLibrary.Dialogs.NeverShowThisAgain.FromCallbacks(() => neverShowAgain, v => neverShowAgain = v);
                messageBox.Owner = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                ret = (messageBox.Show() == PredefinedButtonId.YesButton);
            });

            // The checkbox state is written back only after Yes. If the user ticks the box and
            // presses No, the caller's flag stays false and the question is asked again next time.
            // If the user ticks it and presses Yes, every later call returns true at once.
            if (ret == true)
            {
                neverShowAgainProperty = neverShowAgain;
            }

            return ret;
        }


        public static bool ShowOkCancel(String message, String caption, PredefinedButtonId defButton = PredefinedButtonId.CancelButton, Window Parent = null)
        {
            bool ret = false;

            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var messageBox = new Framework.UXLibrary.MessageBox(message, caption);
                messageBox.Buttons = new PredefinedButtonId[] { PredefinedButtonId.OkButton, PredefinedButtonId.CancelButton };
                messageBox.DefaultButton = defButton;
                messageBox.Owner = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                ret = (messageBox.Show() == PredefinedButtonId.OkButton);
            });

            return ret;
        }

        /// <summary>
        /// Works like the ref overload of ShowYesNo with OK and Cancel: a true flag returns true
        /// without a dialog, and the checkbox copy is written back only when OK is chosen.
        /// </summary>
        public static bool ShowOkCancelWithCheckbox(String message, String caption, ref bool neverShowAgainProperty, PredefinedButtonId defButton = PredefinedButtonId.CancelButton, Window Parent = null)
        {
            if (neverShowAgainProperty == true)
                return true;

            bool ret = false;
            bool neverShowAgain = neverShowAgainProperty;

            DispatcherHelper.InvokeAccessAction(Application.Current.Dispatcher, delegate
            {
                var messageBoxViewModel = new Framework.UXLibrary.MessageBox(message, caption);
                messageBoxViewModel.Buttons = new PredefinedButtonId[] { PredefinedButtonId.OkButton, PredefinedButtonId.CancelButton };
                messageBoxViewModel.DefaultButton = defButton;
                messageBoxViewModel.NeverShowThisAgain = Framework.UXLibrary.Dialogs.NeverShowThisAgain.FromCallbacks(() => neverShowAgain, v => neverShowAgain = v);
                messageBoxViewModel.Owner = Parent == null ? Framework.Wpf.EllemexApplication.CurrentApp.MainWindow : Parent;
                ret = (messageBoxViewModel.Show() == PredefinedButtonId.OkButton);
            });

            if (ret == true)
            {
                neverShowAgainProperty = neverShowAgain;
            }

            return ret;
        }

        /// <summary>
        /// Resolves both keys through StringLoader.Load on the calling thread and passes the texts
        /// to ShowOkCancel.
        /// </summary>
        public static bool ShowOkCancelLocalized(String messageKey, String captionKey, PredefinedButtonId defButton = PredefinedButtonId.CancelButton, Window Parent = null)
        {
            return ShowOkCancel(StringLoader.Load(messageKey), StringLoader.Load(captionKey), defButton, Parent);
        }

    }

}
