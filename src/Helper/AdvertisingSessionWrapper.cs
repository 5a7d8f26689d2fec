/*
 * Wraps a license advertising session so the program can show pending license and trial messages
 * and log what was shown. The wrapper creates the session for the main window and resets it. On
 * DisplayMessages it points the session at the currently active window before letting it display.
 * When something was displayed, the pending limitation events are written to the log. Extension
 * methods classify limitation events, trace them in DEBUG builds, and remove events from a session
 * by event or by limitation id.
 */
using Ellemex.License;
using Ellemex.Recode.Model;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Threading;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Owns the session and disposes it; after Dispose the session field is null.
    /// </summary>
    public class AdvertisingSessionWrapper : IDisposable
    {
        private IAdvertisingSession session;

        private bool disposed;

        #region Constructors

        public AdvertisingSessionWrapper(EllemexAdverSessionMode sessionMode = EllemexAdverSessionMode.NASM_MULTILIMITATION)
        {
            SessionMode = sessionMode;
            session = new CAdvertisingSessionAdapter(App.Current.MainWindowHandle, App.Current.Name, sessionMode);
            Reset();
        }

        #endregion

        #region Properties

        public EllemexAdverSessionMode SessionMode { get; private set; }

        #endregion

        #region Public Methods

        public void Reset()
        {
            if (session != null)
            {
                session.ResetSession();
            }
        }

        /// <summary>
        /// Starts from DMS_NOTHING, so if the session leaves the value untouched the caller sees
        /// that nothing was shown. The optional text is passed through to the session for its
        /// placeholder.
        /// </summary>
        public DisplayMessagesResult DisplayMessages( string replacementForPlaceHolder = "")
        {
            DisplayMessagesResult messageResult = DisplayMessagesResult.DMS_NOTHING;
            DisplayMessagesEx(ref messageResult, replacementForPlaceHolder);
            return messageResult;
        }
        #endregion

        #region Private methods

        private void DisplayMessagesEx(ref DisplayMessagesResult messageResult, string replacementForPlaceHolder)
        {
            // The event list is read before the messages are shown, so the log lists the events
            // that were pending when display began.
            var limitationEvents = session.GetEventList();

            // get active window handle
            IntPtr activeWindowHandle = IntPtr.Zero; 

            // Finding the active window runs on the UI thread, and the call waits at most 200 ms.
            // If it does not complete in time, the handle stays zero and the session keeps its
            // previous parent window.
            Application.Current.Dispatcher.Invoke(new Action(()=>
                {
                    activeWindowHandle = Application.Current.FindActiveWindow().GetHandle();

                }), TimeSpan.FromMilliseconds(200));

            if (IntPtr.Zero != activeWindowHandle)
                session.ParentWindow = activeWindowHandle;

            session.DisplayMessagesEx(ref messageResult, replacementForPlaceHolder);

            Locator.Instance.SimpleLogger.WriteLine("License dialog was called: " + messageResult.ToString());

            // Events are logged only when something was displayed.
            if (messageResult != DisplayMessagesResult.DMS_NOTHING)
            {
                if (limitationEvents != null)
                {
                    foreach (var evt in limitationEvents)
                    {
                        Locator.Instance.SimpleLogger.WriteLine(
                            $"  {evt.adverType}: {evt.hLimName}");
                    }
                    Locator.Instance.SimpleLogger.DumpInvalidLimitations();
                }
            }
        }

        #endregion

        #region IDisposable members

        #region Public methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private methods

        #region Dispose Pattern

        /// <summary>
        /// The disposed flag makes repeated calls return at once; the session is released only when
        /// called with true.
        /// </summary>
        private void Dispose(bool releaseManagedResources)
        {
            if (disposed)
            {
                return;
            }

            if (releaseManagedResources)
            {
                if (session != null)
                {
                    ((IDisposable)session).Dispose();
                    session = null;
                }
            }

            disposed = true;
        }

        #endregion

        #endregion

        #endregion
    }

    internal static class AdvertisingSessionExtensions
    {
        /// <summary>
        /// Covers both the demo warning and the demo license types; an expired demo is checked
        /// separately by IsDemoExpired.
        /// </summary>
        internal static bool IsDemo(this LimitationEvent limitationEvent)
        {
            return (limitationEvent.adverType == AdvertisingType.ADT_DEMO_LICENSE_WARNING || limitationEvent.adverType == AdvertisingType.ADT_DEMOLIC);
        }

        internal static bool IsPatentActivation(this LimitationEvent limitationEvent)
        {
            return (limitationEvent.adverType == AdvertisingType.ADT_PATENT_USAGE_MAIL ||
                   limitationEvent.adverType == AdvertisingType.ADT_PATENT_USAGE_WEBLINK);
        }

        internal static bool IsDemoExpired(this LimitationEvent limitationEvent)
        {
            return limitationEvent.adverType == AdvertisingType.ADT_DEMO_EXPIRED;
        }

        /// <summary>
        /// Calls to this method are dropped unless DEBUG is defined. Each event becomes one line
        /// holding the thread id, limitation id, advertising type and expiry date. The closing
        /// underscore line matches the length of the last event line.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void TraceLimitations(IEnumerable<LimitationEvent> limitationEvents, string description)
        {
            if (limitationEvents.Any())
            {
                Trace.TraceInformation("----- {0} -----", description);

                string limitation = string.Empty;
                foreach (var limitationEvent in limitationEvents)
                {
                    limitation = string.Format(CultureInfo.InvariantCulture,
                                               "{0} {1} {2} {3}", Thread.CurrentThread.ManagedThreadId, limitationEvent.limId,
                                               limitationEvent.adverType, limitationEvent.expDate);
                    Trace.TraceInformation(limitation);
                }

                Trace.TraceInformation(CreateSeparator(limitation.Length));
            }
        }

        /// <summary>
        /// A negative length gives an empty string, since new string would throw on it.
        /// </summary>
        private static string CreateSeparator(int length)
        {
            if (length < 0)
            {
                return string.Empty;
            }

            return new string('_', length);
        }

        internal static void RemoveEventRange(this IAdvertisingSession session, IEnumerable<LimitationEvent> limitationEvents)
        {
            foreach (var limitationEvent in limitationEvents)
            {
                session.RemoveEvent(limitationEvent.eventId);
            }
        }

        /// <summary>
        /// Removes every event whose limitation id matches, using each event's own event id.
        /// </summary>
        internal static void RemoveEvents(this IAdvertisingSession session, LicenseLimitationId limitationId)
        {
            foreach (var limitationEvent in session.GetEventList())
            {
                if (limitationEvent.limId == limitationId)
                {
                    session.RemoveEvent(limitationEvent.eventId);
                }
            }
        }
    }
}
