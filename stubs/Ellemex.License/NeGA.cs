// Stand-in for the maker's NeGA usage-statistics tracker; not the real library.
// It sends nothing anywhere; it only writes what it was asked to send to the trace log.
using System.Diagnostics;

namespace NeGA
{
    public class StartupInfo
    {
        public string TrackingId { get; set; }
        public string ClientId { get; set; }
        public string Domain { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public int OneSessionCount { get; set; }
        public string Solution { get; set; }
    }

    public abstract class TrackerItem
    {
        public string Screen { get; set; }
    }

    public class TrackEvent : TrackerItem
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return string.Format("event {0}/{1}/{2} on {3}", Category, Action, Label, Screen);
        }
    }

    public class TrackPageView : TrackerItem
    {
        public string PageUrl { get; set; }

        public override string ToString()
        {
            return string.Format("page view {0} ({1})", Screen, PageUrl);
        }
    }

    public class TrackCustomData : TrackerItem
    {
        public uint Position { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return string.Format("custom data {0}={1} on {2}", Position, Value, Screen);
        }
    }

    public class TrackerManager
    {
        public void StartAnalyticsTrack(StartupInfo info)
        {
            Trace.WriteLine(string.Format("Analytics (not sent): start {0} {1}, screen {2}", info.AppName, info.AppVersion, info.Solution));
        }

        public void StopAnalyticsTrack()
        {
            Trace.WriteLine("Analytics (not sent): stop");
        }

        public void TrackItem(TrackerItem item)
        {
            Trace.WriteLine("Analytics (not sent): " + item);
        }
    }
}
