/*
 * Video renderer choices as string constants: eight names map to only four distinct values.
 */
namespace Ellemex.Recode.Helper
{
    public static class VideoRenderer
    {
        public const string Default = "NMPC.Settings.Value.Selected.Renderer.Default..{F19081A0-9AE0-482F-ADB3-D2243EE64A66}";
        /// <summary>
        /// VMR7, VMR7MixingMode and VMR7NormalMode share one value, so a stored string cannot tell
        /// them apart, and a switch with two of them as case labels will not compile.
        /// </summary>
        public const string VMR7 = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.7..{C4BD9401-FF75-4592-AEF4-2EC3818FF5EC}";
        public const string VMR7MixingMode = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.7..{C4BD9401-FF75-4592-AEF4-2EC3818FF5EC}";
        public const string VMR7NormalMode = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.7..{C4BD9401-FF75-4592-AEF4-2EC3818FF5EC}";
        /// <summary>
        /// The same holds for the three VMR9 names, which share one string.
        /// </summary>
        public const string VMR9 = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.9..{5498CF23-2B1A-4399-A3EF-BA3DE0F112EE}";
        public const string VMR9MixingMode = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.9..{5498CF23-2B1A-4399-A3EF-BA3DE0F112EE}";
        public const string VMR9NormalMode = "NMPC.Settings.Value.Selected.Renderer.Video.Mixing.Renderer.9..{5498CF23-2B1A-4399-A3EF-BA3DE0F112EE}";
        public const string EnhancedVideo = "NMPC.Settings.Value.Selected.Renderer.Enhanced.Video.Renderer..{84C50BA1-E121-4688-8F54-B0EDCF6893D0}";
    }
}
