/*
 * Wraps one file media source and builds its MediaInfoFile description once, in the constructor.
 */
using Ellemex.Recode.Encoding;
using Ellemex.Recode.MediaInfo;

namespace Ellemex.Recode.ViewModels
{
	public class FileMediaProvider : MediaProvider
	{
		public FileMediaProvider (PttFileMediaSource mediaSource)
		{
			MediaSource = mediaSource;
			MediaInfo = new Ellemex.Recode.MediaInfo.MediaInfoFile(MediaSource);
		}
	}
}
