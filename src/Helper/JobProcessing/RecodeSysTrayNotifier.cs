// The program's icon in the notification area: shows balloon tips (e.g. when a job is done), carries the
// window title as its tooltip and reports clicks. The icon is created when it is first needed.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Wraps one notification area icon that is only created on first use. Setting Tooltip, showing
    /// a balloon tip or adding a click handler all create it. Tooltip keeps the full text, but the
    /// icon gets at most 63 characters. Dispose hides and drops the icon; a later call creates a
    /// new one.
    /// </summary>
    public class RecodeSysTrayNotifier : IDisposable
    {
        /// <summary>Longest tooltip the notification area takes.</summary>
        private const int MaxTooltipLength = 63;

        private NotifyIcon _notifyIcon;
        private string _tooltip = string.Empty;

        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                _tooltip = value ?? string.Empty;
                // A 100-character title shows its first 63 characters on the icon, while the
                // getter still returns all 100.
                NotifyIcon.Text = _tooltip.Length > MaxTooltipLength ? _tooltip.Substring(0, MaxTooltipLength) : _tooltip;
            }
        }

        public void ShowBalloonTip(string title, string text, int timeout)
        {
            // The timeout is passed to NotifyIcon, which takes it in milliseconds.
            NotifyIcon.ShowBalloonTip(timeout, title, text, ToolTipIcon.Info);
        }

        public void AddClickEvent(EventHandler handler)
        {
            // Handlers attach to the current icon, so after Dispose a newly created icon has none
            // of them.
            NotifyIcon.Click += handler;
        }

        public void RemoveClickEvent(EventHandler handler)
        {
            NotifyIcon.Click -= handler;
        }

        public void Dispose()
        {
            if (_notifyIcon != null)
            {
                // Hiding the icon before Dispose takes it out of the notification area at once.
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        private NotifyIcon NotifyIcon
        {
            get
            {
                if (_notifyIcon == null)
                {
                    _notifyIcon = new NotifyIcon { Icon = GetApplicationIcon(), Text = _tooltip, Visible = true };
                }
                return _notifyIcon;
            }
        }

        private static Icon GetApplicationIcon()
        {
            try
            {
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    // The icon of the entry assembly's file is used. When there is no entry
                    // assembly, no icon, or any exception, the generic application icon is used
                    // instead.
                    return Icon.ExtractAssociatedIcon(entry.Location) ?? SystemIcons.Application;
                }
            }
            catch (Exception)
            {
            }
            return SystemIcons.Application;
        }
    }
}
