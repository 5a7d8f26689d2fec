// The picture a timeline is made for when it is handed to the authoring application: frame size,
// frame rate and display aspect ratio of the target medium.
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class TargetReference
    {
        public TargetReference(Resolution resolution, double frameRate, double aspectRatio)
        {
            Resolution = resolution;
            FrameRate = frameRate;
            AspectRatio = aspectRatio;
        }

        public Resolution Resolution { get; private set; }

        public double FrameRate { get; private set; }

        public double AspectRatio { get; private set; }
    }
}
