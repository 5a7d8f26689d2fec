/*
 * Acts as the base for encoders built on a transcoder profile. The constructor stores the profile
 * and picks the DVD or the general video encoder from the profile type string. It then adds audio
 * streams up to the requested count, capped by what the profile supports, and wraps each current
 * stream in a PttAudioEncoder indexed by position. DumpSettings renders the general, video and
 * audio property containers as indented text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using NMCoFoundationLib;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    public abstract class PttEncoder : IEncoder
	{
		public PttEncoder(INMTranscoderProfileGeneric profile, RecodeBaseProfile baseProfile, int audioStreamCount)
		{
			Profile = profile;
			// With a null profile the constructor stops here and leaves every other member unset.
			if (Profile == null)
			{
				return;
			}
			BaseProfile = baseProfile;
			ProfileGUID = BaseProfile.GUID;
			EncoderType = Profile.Type;
			if (EncoderType == "NMT.ProfileType.Dvd.Recompilation..{614550FC-3CCA-4B74-9411-08141E9743FC}")
			{
				Video = new Ellemex.Recode.Encoding.PTT.PttDvdVideoEncoder(this);
			}
			else
			{
				Video = new Ellemex.Recode.Encoding.PTT.PttVideoEncoder(this);
			}		
			// Streams are only ever added, never removed. For example, with 1 current stream, 3
			// requested and 2 supported, one stream is added.
			for (int i = Profile.CurrentAudioStreamCount; i < audioStreamCount && i < Profile.SupportedAudioStreamCount; i++)
			{
				Profile.AddAudioStream();
			}
			_audioEncoders = new List<IAudioEncoder>();
			// Every current stream is wrapped, which can be more than audioStreamCount if the
			// profile already had more streams.
			for (int j = 0; j < Profile.CurrentAudioStreamCount; j++)
			{
				_audioEncoders.Add(new PttAudioEncoder(this, j));
			}
		}

		public INMTranscoderProfileGeneric Profile { get; private set; }

		public RecodeBaseProfile BaseProfile { get; set; }

		public IVideoEncoder Video { get; private set; }

		private List<IAudioEncoder> _audioEncoders;

		public IAudioEncoder FirstAudio
		{
			get
			{
				return Audio(0);
			}
		}

		/// <summary>
		/// An index outside 0 to count-1 returns null instead of throwing.
		/// </summary>
		public IAudioEncoder Audio(int index)
		{
			if (index < 0 || index >= _audioEncoders.Count)
			{
				return null;
			}
			return _audioEncoders[index];
		}

		public IEncoderProperty<long> TargetSize { get; protected set; }

		public int MaxAudioStreamsSupported
		{
			get
			{
				return Profile.SupportedAudioStreamCount;
			}
		}

		public string EncoderType { get; private set; }

		public string ProfileGUID { get; private set; }

		public string DumpSettings(bool extended = true)
		{
			if (Profile == null)
				return "not available";

			string description = Profile.Type + "\n";
			try
			{
				// The general section is always non-extended, and an exception while reading it
				// drops only that section.
				description += CheckProperties("General", Profile.PropertyContainer);
			}
			catch (Exception) { }

			if (Profile.SupportedVideoStreamCount>0)
				description += CheckProperties("Video", Profile.get_VideoPropertyContainer(0), extended);

			for (int idx = 0; idx < Profile.CurrentAudioStreamCount; ++idx)
				description += CheckProperties("Audio track " + idx, Profile.get_AudioPropertyContainer(idx), extended);

			return description;
		}

		private string CheckProperties(string desc, INMProfilePropertyContainer container, bool extended = false)
		{
			var builder = new StringBuilder();
			// The builder is never null; a null container yields an empty string.
			if (builder == null || container == null)
				return "";

			builder.AppendLine(desc);
			for (int idx = 0; idx < container.SupportedPropertyCount; ++idx)
			{
				string property = container.get_SupportedPropertyByIndex(idx);
				// Keeps the last dot-separated segment, so "NMT.AudioProperty.Channels" is listed
				// as "Channels".
				string name = property.Split('.').LastOrDefault();
				string value = container.get_PropertyValue(property).ToString();
				builder.AppendLine("  " + name + " = " + value);
				if (extended)
				{
					// Failures while reading restriction details are swallowed per property, and
					// the blank separator line is still appended.
					try
					{
						var values = container.get_CurrentValues(property);
						switch (values.RestrictionType)
						{
							case "RestrictionType.List":
								var list = values.ValueList;
								for (int dx = 0; dx < list.Count; ++dx)
								{
									var element = list.get_ValueByIndex(dx);
									if (element != null)
										builder.AppendLine("    " + element);
								}
								break;
							case "RestrictionType.Range":
								builder.AppendLine(string.Format("    {0}: {1}..{2}", values.Alignment, values.Min, values.Max));
								break;
							default:
								break;
						}
					}
					catch (Exception) { }
					builder.AppendLine();
				}
			}
			builder.AppendLine();

			return builder.ToString();
		}
	}
	// @} [TAG:class]
}
