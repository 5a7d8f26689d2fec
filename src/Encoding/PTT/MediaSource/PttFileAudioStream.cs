/*
 * Describes one audio stream of a source file from its metadata property container. The
 * constructor runs Init first, which reads the format string, channel count, bit rate and sample
 * rate. Init maps the format through GetAudioEncoding to an AudioEncoding and to the license
 * limitation that format needs. Only after that are the language and display name built, because
 * the name uses Format. AudioAttributes starts as a new ProfileAudioAttributes and can be replaced
 * from outside.
 */
using System;
using System.ComponentModel;
using System.Text;
using Ellemex.License;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Devices;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Resources.LRUriHelper;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
	/// <summary>
	/// This class represents a PttFileAudio Stream
	/// </summary>
	internal class PttFileAudioStream : PttFileItem, IAudioStream, IAudioStreamWithProfile
	{
		#region Construction / Destruction

		public PttFileAudioStream(Ellemex.Framework.SmmContracts.IPropertyContainer streamMetaData, NMTTranscoderLib.INMTranscoderItemConfigurator configurator, PttFileItem parent, PttFileItem previous, string uniqueId, int internalIndex)
			: base(streamMetaData, configurator, parent, previous, uniqueId)
		{
			InternalIndex = internalIndex;
			// Must run before the name is built below, because Format keeps its default value
			// until Init sets it.
			Init();

			AudioAttributes = new ProfileAudioAttributes();

			// Initiate Audio Stream language
            LanguageHelper.Language lang = LanguageHelper.LanguageFromThreeLetterCode(Helper.MetadataHelper.GetMetaInfoStringValue(configurator, "NMT.MetaData.StreamLanguage"));

			// The language comes from the three-letter code in NMT.MetaData.StreamLanguage, and
			// Language and TwoLetterLC are both taken from that one lookup result.
			Language = lang.DisplayName;
			TwoLetterLC = lang.Iso639Alpha2;

			string name = Language + " " + Format.GetLocalizedDescription();
			// The channel suffix is added only when the metadata holds a channel count. For
			// example, a stream with 6 channels gets the language, then the localized format
			// description, then 6 followed by the localized idsChannelSuffix text.
			if (streamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.NMT_Audiostream_Channels)))
			{
				name += " " + streamMetaData.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.NMT_Audiostream_Channels)) + StringLoader.Load("idsChannelSuffix");
			}
			Name = name;
		}

		protected override string GetItemDisplayName()
		{
			// Unlike Name, this formats the Channels property through
			// PttItem.GetChannelsDisplayString, so the two strings can show channels differently.
			return String.Format("{0} {1} {2}", this.Language, this.Format.GetLocalizedDescription(), PttItem.GetChannelsDisplayString(this.Channels));
		}

		public int InternalIndex
		{
			get;
			private set;
		}

		#endregion

		#region Properties

		public ProfileAudioAttributes AudioAttributes { get; set; }

		public int BitRate { get; private set; }

		public int Channels { get; private set; }

		public int SampleRate { get; private set; }

		public AudioEncoding Format { get; private set; }

		public string DisplayFormat
		{
			get { return PttItem.GetFormatDisplayString(Format); }
		}

		#endregion

		#region Operations

		private void Init()
		{
			// Starts at 0 because GetAudioEncoding assigns the limitation only for some formats.
			// For PCM, HDA, WMA, an unrecognised string, or AC3 with a channel count other than 2
			// or 6, LicenseLimitation stays 0.
			LicenseLimitationId limit = 0;
			// Channels have to be determined first
			int numCh = StreamMetaData.GetInt32Value(PredefinedPropertyKey.NMT_Audiostream_Channels);
            string format = StreamMetaData.GetStringValue(PredefinedPropertyKey.NMT_Audiostream_Format);
            Format = GetAudioEncoding(format, numCh, ref limit);
			LicenseLimitation = limit;

			// Just store it for easy access
			BitRate = StreamMetaData.GetInt32Value(PredefinedPropertyKey.NMT_Audiostream_BitRate);
			Channels = StreamMetaData.GetInt32Value(PredefinedPropertyKey.NMT_Audiostream_Channels);
			SampleRate = StreamMetaData.GetInt32Value(PredefinedPropertyKey.NMT_Audiostream_SampleRate);
		}
		#endregion


		/// <summary>
		/// Maps the exact, case-sensitive format string to an AudioEncoding. Any string not listed
		/// returns AudioEncoding.Unknown and leaves limitation as the caller passed it in. The
		/// channel count matters only for AC3: "AC3" with 2 channels gives EDT_NERORECODE_AC3_2MIX,
		/// with 6 channels gives EDT_NERORECODE_AC3_6CH, and with 5 channels keeps the incoming
		/// limitation.
		/// </summary>
		public static AudioEncoding GetAudioEncoding(string format, int channels, ref LicenseLimitationId limitation)
		{
			AudioEncoding encoding = AudioEncoding.Unknown;

			switch (format)
			{
				case "MPEG":
				case "MPEG1_L2":
				case "MPEG1_L1":
				case "MPEG2_L1":
				case "MPEG2_L2":
				case "MPEG25_L1":
				case "MPEG25_L2":
					encoding = AudioEncoding.Mpeg12;
					limitation = LicenseLimitationId.EDT_NRV_HEENC_MPEG12;
					break;

				case "MPEG1_L3":
				case "MPEG2_L3":
				case "MPEG25_L3":
					encoding = AudioEncoding.Mp3;
					limitation = LicenseLimitationId.EDT_NRV_HEENC_MP3;
					break;

				case "AAC":
					encoding = AudioEncoding.AAC;
					limitation = LicenseLimitationId.EDT_NRV_MEENC_AAC;
					break;

				// AAC-FillFX98
				case "SLS":
					encoding = AudioEncoding.SLS;
					limitation = LicenseLimitationId.EDT_RECODE_LIC_SLS;
					break;

				case "HEAAC":
					encoding = AudioEncoding.HEAac;
					limitation = LicenseLimitationId.EDT_NRV_HEENC_HEAAC;
					break;

				case "LCAAC":
				case "NSLA":
					encoding = AudioEncoding.LCAac;
					limitation = LicenseLimitationId.EDT_NRV_MEENC_AAC;
					break;

				case "PSAAC":
					encoding = AudioEncoding.PSAac;
					limitation = LicenseLimitationId.EDT_NRV_HEENC_PSAAC;
					break;

				// FillFX107
				case "AC3":
					encoding = AudioEncoding.AC3;
					if (channels == 2)
						limitation = LicenseLimitationId.EDT_NERORECODE_AC3_2MIX;
					else if (channels == 6)
						limitation = LicenseLimitationId.EDT_NERORECODE_AC3_6CH;

					break;

				case "AIFF":
					encoding = AudioEncoding.Aiff;
					limitation = LicenseLimitationId.EDT_NMAUDIO_AIFF;
					break;

				case "AMR":
				case "AMR-WB":
					encoding = AudioEncoding.Amr;
					limitation = LicenseLimitationId.EDT_NRV_NRVCAMR;
					break;
				case "MONKEYSAUDIO":
					encoding = AudioEncoding.MonkeysAudio;
					limitation = LicenseLimitationId.EDT_ELLEMEX_RECODE_AUDIO_MONKEYSAUDIO;
					break;
				// All three HDA variants map to AudioEncoding.Hda and, like PCM, set no
				// limitation.
				case "HDA":
					encoding = AudioEncoding.Hda;
					break;
				case "HDA_HD":
					encoding = AudioEncoding.Hda;
					break;
				case "HDA_HD_Lossless":
					encoding = AudioEncoding.Hda;
					break;

				case "LPCM":
				case "PCM":
					encoding = AudioEncoding.Pcm;
					break;

				case "FLAC":
					encoding = AudioEncoding.FLAC;
					limitation = LicenseLimitationId.EDT_ELLEMEX_RECODE_AUDIO_FLAC;
					break;

				case "VORBIS":
					encoding = AudioEncoding.Vorbis;
					limitation = LicenseLimitationId.EDT_NERORECODE_LIC_GENERIC;
					break;

				// FillFX111
				case "WMA":
				case "WMA_LL":
				case "WMA_VOICE9":
					encoding = AudioEncoding.WMA;
					// Always default limitation, as we don't know yet which stream will be used
					break;

			}

			return encoding;
		}


		public AudioExtension Extension
		{
			// Fixed at AudioExtension.An for every file audio stream, whatever its format.
			get { return AudioExtension.An; }
		}


		#region actual audio

		public string Language { get; private set; }

		public string TwoLetterLC { get; private set; }

		public LicenseLimitationId LicenseLimitation { get; private set; }

		#endregion
	}
}
