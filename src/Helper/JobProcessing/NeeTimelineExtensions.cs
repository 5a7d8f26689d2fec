// Adds a video group with its own output format and one video track to a timeline (used by NVTimelineHelper).
using Ellemex.Framework.SmmContracts;
using NEE;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public static class NeeTimelineExtensions
    {
        public static INeTimelineTrack AppendNewVideoTrack(this INeTimeline timeline, TimelineVideoFormat format)
        {
            NeTimelineGroup group = new NeTimelineGroup();
            ((INeTimelineGroup)group).SetVideoOutputFormat(format);
            timeline.AddGroup(group);

            NeTimelineTrack track = new NeTimelineTrackClass();
            group.AppendVideoTrack(track);
            return track;
        }
    }
}
