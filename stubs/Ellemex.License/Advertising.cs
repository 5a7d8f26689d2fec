// Stand-in for the maker's advertising service (Ellemex.License ad sessions); not the real library.
// It shows nothing and always answers that nothing was shown or changed, so no ad unlocks anything.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellemex.Recode.Model;

namespace Ellemex.License
{
    /// <summary>
    /// The session keeps each limitation given to SetCustomAdvertisingText as a pending event with
    /// the next id, the title as its name and no expiry. Displaying only traces the app name, mode
    /// and pending count and leaves the result as it was, so DisplayMessages gives DMS_NOTHING.
    /// Events are removed by id, or all of them at reset or dispose.
    /// </summary>
    public enum EllemexAdverSessionMode
    {
        NASM_MULTILIMITATION,
        e_Modal,
        Enhanced,
        Render,
        EllemexAdverSessionMode_Blocking
    }

    public enum DisplayMessagesResult
    {
        DMS_NOTHING = 0,
        messagesChanged,
        DisplayMessagesResult_Abort,
        DisplayMessagesResult_RestartTask,
        Restart_SesssionModeNotSupported
    }

    public enum AdvertisingType
    {
        ADT_DEMOLIC,
        ADT_DEMO_LICENSE_WARNING,
        ADT_DEMO_EXPIRED,
        ADT_PATENT_USAGE_MAIL,
        ADT_PATENT_USAGE_WEBLINK,
        SetModeless
    }

    /// <summary>
    /// An advertising session: keeps the messages it was given as pending events but never shows one.
    /// </summary>
    public class CAdvertisingSessionAdapter : IAdvertisingSession, IDisposable
    {
        private readonly List<LimitationEvent> _events = new List<LimitationEvent>();
        private readonly string _appName;
        private readonly EllemexAdverSessionMode _mode;
        private int _nextEventId = 1;

        public CAdvertisingSessionAdapter(IntPtr parentWindow, string appName, EllemexAdverSessionMode mode)
        {
            ParentWindow = parentWindow;
            _appName = appName;
            _mode = mode;
        }

        public IntPtr ParentWindow { get; set; }

        public void SetCustomAdvertisingText(AdvertisingType type, LicenseLimitationId[] limitations, string imagePath, string title, string text, WebLinkId link)
        {
            foreach (LicenseLimitationId id in limitations ?? new LicenseLimitationId[0])
            {
                _events.Add(new LimitationEvent { eventId = _nextEventId++, limId = id, adverType = type, hLimName = title, expDate = DateTime.MaxValue });
            }
        }

        public DisplayMessagesResult DisplayMessages()
        {
            DisplayMessagesResult result = DisplayMessagesResult.DMS_NOTHING;
            DisplayMessagesEx(ref result, string.Empty);
            return result;
        }

        /// <summary>Shows nothing, so the result is left as the caller set it.</summary>
        public void DisplayMessagesEx(ref DisplayMessagesResult result, string replacementForPlaceHolder)
        {
            Trace.WriteLine(string.Format("{0}: advertising session ({1}) shows nothing; {2} message(s) pending.", _appName, _mode, _events.Count));
        }

        public LimitationEvent[] GetEventList()
        {
            return _events.ToArray();
        }

        public void RemoveEvent(int eventId)
        {
            _events.RemoveAll(e => e.eventId == eventId);
        }

        public void ResetSession()
        {
            _events.Clear();
        }

        public void Dispose()
        {
            _events.Clear();
        }
    }
}

namespace Ellemex.Recode.Model
{
    using Ellemex.License;

    /// <summary>A pending advertising message about one limitation.</summary>
    public struct LimitationEvent
    {
        public int eventId;
        public LicenseLimitationId limId;
        public AdvertisingType adverType;
        public string hLimName;
        public DateTime expDate;
    }

    public interface IAdvertisingSession
    {
        IntPtr ParentWindow { get; set; }

        void DisplayMessagesEx(ref DisplayMessagesResult result, string replacementForPlaceHolder);

        LimitationEvent[] GetEventList();

        void RemoveEvent(int eventId);

        void ResetSession();
    }
}
