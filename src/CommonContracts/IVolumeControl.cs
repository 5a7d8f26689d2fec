// Volume and mute of a player, with the bounds and step sizes of a volume slider.
namespace Ellemex.Recode.CommonContracts
{
    public interface IVolumeControl
    {
        double Volume { get; set; }

        bool Mute { get; set; }

        double MinVolume { get; }

        double MaxVolume { get; }

        double SmallChange { get; }

        double LargeChange { get; }
    }
}
