// An audio stream that carries its own encoding settings (the Ptt* audio stream classes).
namespace Ellemex.Recode.JobManager
{
    public interface IAudioStreamWithProfile
    {
        ProfileAudioAttributes AudioAttributes { get; }
    }
}
