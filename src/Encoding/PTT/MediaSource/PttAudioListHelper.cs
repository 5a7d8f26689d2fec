/*
 * Resolves the effective audio settings of every enabled audio stream in a media source that
 * carries a profile. For encoding, bit rate, channels and sampling rate, AudioStreamAttributes
 * takes the profile value unless it is Unavailable, and otherwise falls back to the source
 * stream's own value, snapping numeric values to the nearest enum member. Bit-rate mode is copied
 * from the profile with no fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
	/// <summary>
	/// Stores AudioAttributes (for Profile Settings only)
	/// </summary>
	public class AudioStreamAttributes
	{
		public AudioStreamAttributes(IAudioStreamWithProfile stream)
		{
			var sourceStream = stream as IAudioStream;
			
			Encoding = stream.AudioAttributes.AudioFormatID.ID != AudioEncoding.Unavailable ? 
						stream.AudioAttributes.AudioFormatID.ID : 
						sourceStream.Format;

			BitRate = stream.AudioAttributes.AudioBitRateID.ID != AudioBitRate.Unavailable ? 
						stream.AudioAttributes.AudioBitRateID.ID : 
						GetNearestEnumValue<AudioBitRate>(sourceStream.BitRate);

			BitRateMode = stream.AudioAttributes.AudioBitRateModeID.ID;

			Channels = stream.AudioAttributes.AudioChannelID.ID != AudioChannel.Unavailable ? 
						stream.AudioAttributes.AudioChannelID.ID : 
						GetNearestEnumValue<AudioChannel>(sourceStream.Channels);

			SamplingRate = stream.AudioAttributes.AudioSamplingRateID.ID != AudioSamplingRate.Unavailable ? 
							stream.AudioAttributes.AudioSamplingRateID.ID : 
							GetNearestEnumValue<AudioSamplingRate>(sourceStream.SampleRate);
		}

		public AudioEncoding Encoding
		{
			get;
			private set;
		}

		public AudioBitRate BitRate
		{
			get;
			private set;
		}
		
		public BitrateMode BitRateMode
		{
			get;
			private set;
		}

		public AudioChannel Channels
		{
			get;
			private set;
		}

		public AudioSamplingRate SamplingRate
		{
			get;
			private set;
		}

		/// <summary>
		/// Orders every member of T by how far its integer value is from val and takes the first.
		/// For example, with members 44100 and 48000, a val of 47000 gives 48000, since 1000 is
		/// less than 2900. On a tie, the member that comes first in Enum.GetValues order wins,
		/// because OrderBy is stable.
		/// </summary>
		private T GetNearestEnumValue<T>(int val)
		{
			return Enum.GetValues(typeof(T)).OfType<T>().OrderBy(n => Math.Abs(Convert.ToInt32(n) - val)).First();			
		}
	}


	public class TargetAudioAttributes
	{
		private IMediaSource _mediaSource;

		public TargetAudioAttributes(IMediaSource mediaSource)
		{
			_mediaSource = mediaSource;
		}

		/// <summary>
		/// Evaluated lazily, so each enumeration walks the descendants again and builds new
		/// AudioStreamAttributes objects.
		/// </summary>
		public IEnumerable<AudioStreamAttributes> AllAudioAttributes
		{
			get
			{
				// here we have all audio stream attributes
				return _mediaSource.Descendants().Where(i => i is IAudioStreamWithProfile && i.Enabled).Select(i => new AudioStreamAttributes((IAudioStreamWithProfile)i));
			}
		}
	}
}
