/*
 * Provides static WPF helpers: depth-first searches down and up the visual tree for the first
 * element of a given type, a wait cursor that clears itself once the dispatcher goes idle, and a
 * check whether a string would overflow a control when drawn in the control's font. The two
 * busy-cursor methods share the static IsBusy flag, so only one idle timer is pending at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;

namespace Ellemex.Recode.Helper.UIHelper
{
    public static class Utils
    {
        /// <summary>
        /// True from SetBusyState() until the idle timer tick resets it, so repeated calls while
        /// busy neither stack cursor overrides nor start extra timers.
        /// </summary>
        private static bool IsBusy = false;

        /// <summary>
        /// Pre-order depth-first search: each child is tested before its own subtree is searched,
        /// so a match deep under the first child wins over a direct match in a later child; the
        /// passed visual itself is never tested, and null means no match.
        /// </summary>
        public static T FindChild<T>(System.Windows.Media.Visual visual) where T : Visual
        {
            //recursive check child
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(visual); index++)
            {
                Visual child;
                if ((child = VisualTreeHelper.GetChild(visual, index) as Visual) is T)
                {
                    return child as T;
                }
                else
                {
                    child = FindChild<T>(child);
                    if (child is T)
                    {
                        return child as T;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from the parent, so the passed visual is never returned even if it is a T;
        /// returns null once the walk passes the root.
        /// </summary>
        public static T FindAncestor<T>(System.Windows.Media.Visual visual)
            where T : System.Windows.Media.Visual
        {
            while (visual != null)
            {
                visual = VisualTreeHelper.GetParent(visual) as Visual;
                if (visual is T)
                {
                    return visual as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the wait cursor until the UI thread next reaches ApplicationIdle priority, after
        /// queued work such as layout has run; no matching call is needed to clear it.
        /// </summary>
        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool busy)
        {
            if (busy != IsBusy)
            {
                try
                {
                    IsBusy = busy;
                    Mouse.OverrideCursor = busy ? Cursors.Wait : null;
                    if (IsBusy)
                    {
                        // This DispatcherTimer constructor starts the timer at once; with a zero
                        // interval the tick runs as soon as the dispatcher is idle.
                        new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs once per busy period: clears IsBusy and the cursor override, then stops the timer
        /// so it does not fire again.
        /// </summary>
        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                SetBusyState(false);
                timer.Stop();
            }
        }

        // create a typeface that corresponds to the control's font
        public static bool CalculateIsTextTrimmed<T>(T control, string text, bool wrap = false, double factor = 1) where T : Control
        {
            // Measures the text in the control's font. In wrap mode the text is wrapped at
            // ActualWidth and its height is compared; otherwise its single-line width is compared.
            // factor scales the measurement. Example: width 120.4 with factor 1 and layout
            // rounding on becomes 120, and against an ActualWidth of 120 the difference is 0, so
            // the text is not trimmed.
            var typeface = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
            if (wrap)
            {
                FormattedText ft = new FormattedText(text, CultureInfo.CurrentCulture, control.FlowDirection, typeface, control.FontSize, control.Foreground)
                {
                    MaxTextWidth = control.ActualWidth
                };
                double neededHeight = ft.Height * factor;
                if (control.UseLayoutRounding)
                {
                    neededHeight = Math.Round(neededHeight);
                }
                // The 0.0001 tolerance stops tiny floating-point differences from counting as
                // trimming.
                return neededHeight - control.ActualHeight > 0.0001;
            }
            else
            {
                FormattedText ft = new FormattedText(text, CultureInfo.CurrentCulture, control.FlowDirection, typeface, control.FontSize, control.Foreground);
                double neededWidth = ft.Width * factor;
                if (control.UseLayoutRounding)
                {
                    neededWidth = Math.Round(neededWidth);
                }
                return neededWidth - control.ActualWidth > 0.0001;
            }

        }
    }

}
