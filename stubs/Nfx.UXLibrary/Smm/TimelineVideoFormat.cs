// Stand-in for the maker's media library service contracts (Ellemex.Framework.SmmContracts); not the real library.
// The video format of an edit timeline: frame size, frame duration (100 ns units) and aspect ratio.
using System.Windows;
using NEE;

namespace Ellemex.Framework.SmmContracts
{
    public class TimelineVideoFormat
    {
        public Size Resolution { get; set; }

        public int FrameDuration { get; set; }

        public TLAspectRatio AspectRatio { get; set; }
    }
}
