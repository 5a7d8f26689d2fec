/*
 * Holds two media sources for the same DVD in one burning job and switches between them: the
 * source passed in is used as it is for shrinking, and a second source is built from the same
 * VideoDvd for DVD-to-file ripping. DvdShrinking picks the active source by comparing MediaSource
 * with ShrinkingMediaSource, and its setter swaps MediaSource and MediaInfo together. Each mode
 * also keeps its own encoder, which the Encoder property routes to. SetMediaSource must run before
 * switching modes, because it creates the ripping source and both MediaInfoDvd objects. Dispose
 * releases both sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.Utilities.Collections;
using Ellemex.Recode.ViewModels.Burning;

namespace Ellemex.Recode.ViewModels
{
	public abstract class DualMediaContentJobVM : BurningJobVM
	{
#region Fields & Properties
		MediaInfoDvd _rippingMediaInfo;
		MediaInfoDvd _shrinkingMediaInfo;
		EncoderContainer _rippingEncoder;
		EncoderContainer _shrinkingEncoder;

		/// <summary>
		/// Two encoder fields are kept, one per mode, and DvdShrinking decides which one is read or
		/// written. Flipping DvdShrinking therefore exposes the other mode's encoder, but only this
		/// setter raises the "Encoder" change notification.
		/// </summary>
		public override EncoderContainer Encoder
		{
			get
			{
				return DvdShrinking ? _shrinkingEncoder : _rippingEncoder;
			}

			set
			{
				if(DvdShrinking)
					_shrinkingEncoder =value;
				else
					_rippingEncoder = value;

				ReportPropertyChanged("Encoder");
			}
		}

		public PttDvdMediaSource ShrinkingMediaSource { get; set; }
		public PttDvdMediaSource RippingMediaSource { get; set; }
		/// <summary>
		/// The getter compares references. The setter does nothing when the requested source is
		/// already active, so assigning the current value skips both the MediaInfo swap and the
		/// Update call.
		/// </summary>
		public bool DvdShrinking
		{
			get
			{
				return MediaSource == ShrinkingMediaSource;
			}

			set
			{
				PttDvdMediaSource newMediaSource = value ? ShrinkingMediaSource : RippingMediaSource;

				if(newMediaSource != MediaSource)
				{
					MediaSource = newMediaSource;
					MediaInfo = value ? _shrinkingMediaInfo : _rippingMediaInfo;
					newMediaSource.Update(true, false);
				}
			}
		}
	#endregion

		public DualMediaContentJobVM(RecodeJob job)
			: base(job)
		{
		}

		/// <summary>
		/// Returns true when the job's UniqueMediaID is null or empty.
		/// </summary>
		public bool ImportedForTheFirstTime()
		{
			return string.IsNullOrEmpty(Job.UniqueMediaID);
		}

		/// <summary>
		/// The given source becomes the shrinking source, and a DvdToFile source is built from its
		/// VideoDvd. If that build returns null, an IOException is thrown before any media info is
		/// created.
		/// </summary>
		public void SetMediaSource(PttDvdMediaSource mediaSource)
		{
			ShrinkingMediaSource = mediaSource;
			RippingMediaSource = PttDvdMediaSourceFactory.CreateFromVideoDvd(mediaSource.VideoDvd, PttDvdMediaSourceType.DvdToFile, null, false);

			if(RippingMediaSource == null ) 
				throw new IOException();
			// Dispatcher.Invoke blocks until the lambda has run on the dispatcher thread, so both
			// MediaInfoDvd objects exist before DvdShrinking is set below. The ripping source and
			// its info reuse the shrinking thumbnails.
			Dispatcher.Invoke(() =>
				{
					RippingMediaSource.Thumbnail = ShrinkingMediaSource.Thumbnail;
					_rippingMediaInfo = new MediaInfoDvd(RippingMediaSource);
					_shrinkingMediaInfo = new MediaInfoDvd(ShrinkingMediaSource);

					_rippingMediaInfo.Thumbnail = _shrinkingMediaInfo.Thumbnail;
					// MediaInfo is assigned here because the DvdShrinking setter below skips its
					// own MediaInfo assignment when MediaSource already equals
					// ShrinkingMediaSource.
					MediaInfo = DvdShrinking ? _shrinkingMediaInfo : _rippingMediaInfo;
				});
			DvdShrinking = true;

			// The ripping source is refreshed and its size estimated here, since the DvdShrinking
			// setter only updates the source it switches to.
			RippingMediaSource.Update(true, false);
			RippingMediaSource.UpdateEstimatedSize();
		}

		/// <summary>
		/// Flattens both MainMovies trees and pairs their items by position. When the counts differ
		/// it shows nothing. Each dump is shown in a message box and copied to the clipboard in
		/// turn, so the clipboard ends up holding the ripping dump.
		/// </summary>
		void DumpItemsInfo()
		{
			List<IItem> shrinkingTree = new List<IItem>(ShrinkingMediaSource.MainMovies.Descendants());
			List<IItem> rippingTree = new List<IItem>(RippingMediaSource.MainMovies.Descendants());

			if(shrinkingTree.Count == rippingTree.Count)
			{
				var shrinkingEnumator = shrinkingTree.GetEnumerator();
				var rippingEnumator = rippingTree.GetEnumerator();

				string dump1 = "";
				string dump2 = "";

				// The counts are equal, so both enumerators run out on the same step.
				while(rippingEnumator.MoveNext() && shrinkingEnumator.MoveNext() )
				{
					dump1 += DumpItemInfo(shrinkingEnumator.Current as IItem);
					dump2 += DumpItemInfo(rippingEnumator.Current as IItem);
				}

				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						RecodeMessageBox.Show(dump1, "From", null);
						System.Windows.Clipboard.SetText(dump1);

						RecodeMessageBox.Show(dump2, "To", null);
						System.Windows.Clipboard.SetText(dump2);
					}));
			}
		}

		/// <summary>
		/// Appends one section for each interface the item implements, so a single item can produce
		/// several sections. A null item matches none of the checks and yields only the separator.
		/// </summary>
		string DumpItemInfo(IItem item)
		{
			string msg = "";

			if(item != null)
			{
				IItem iitem = item;
				msg += string.Format("IItem members:\n" +
				          "  Name: {0}\n" +
				          "  CanChangeEnabled: {1}\n" +
				          "  CanSetName: {2}\n" +
				          "  Enabled: {3}\n" +
				          "  Parent: {4}\n" +
				          "  Next: {5}\n" +
				          "  Previous: {6}\n" +
				          "  FirstChild: {7}\n" +
				          "  Size: {8}\n" +
				          "  UniqueId: {9}\n",
				          iitem.Name, iitem.CanChangeEnabled, iitem.CanSetName, iitem.Enabled,
				          iitem.Parent, iitem.Next, iitem.Previous, iitem.FirstChild, iitem.Size, iitem.UniqueId);
			}

			if(item is ICompressableItem)
			{
				ICompressableItem item2 = item as ICompressableItem;
				msg += string.Format("ICompressableItem members:\n" +
				          "  Quality: {0}\n" +
				          "  CanSetQuality: {1}\n" +
				          "  MinQuality: {2}\n" +
				          "  MaxQuality: {3}\n" +
				          "  CompressedSize: {4}\n",
				          item2.Quality, item2.CanSetQuality, item2.MinQuality, item2.MaxQuality, item2.CompressedSize);
			}
			if(item is ICompressableItem)
			{
				msg += string.Format("ICompressableItem members:\n");
			}
			if(item is IAudioStream)
			{
				IAudioStream audioStream = item as IAudioStream;
				msg += string.Format("IAudioStream members:\n" +
				          "  BitRate: {0}\n" +
				          "  Channels: {1}\n" +
				          "  SampleRate: {2}\n" +
				          "  Codec: {3}\n" +
				          "  Extension: {4}\n" +
				          "  Language: {5}\n",
				          audioStream.BitRate, audioStream.Channels, audioStream.SampleRate,
				          audioStream.Format.ToString(), audioStream.Extension,
				          audioStream.Language);
			}
			if(item is IDvdAngle)
			{
				msg += "IDvdAngle members:\n";
			}
			if(item is IDvdCategory)
			{
				IDvdCategory cat = item as IDvdCategory;
				msg += string.Format("IDvdCategory members:\n" +
				          "  Type: {0}\n",
				          cat.Type);
			}
			if(item is ISubtitleStream)
			{
				ISubtitleStream subtitle = item as ISubtitleStream;
				msg += string.Format("ISubtitleStream members:\n" +
				          "  Language: {0}\n" +
				          "  Extension: {1}\n",
				          subtitle.Language, subtitle.Extension);
			}
			if(item is IMediaItem)
			{
				IMediaItem mediaItem = item as IMediaItem;
				msg += string.Format("IMediaItem members:\n" +
				          "  Duration: {0}\n",
				          mediaItem.Duration);
			}
			if(item is IVideoStream)
			{
				IVideoStream videoStream = item as IVideoStream;
				msg += string.Format("IVideoStream members:\n" +
				          "  BitRate: {0}\n" +
				          "  FrameRate: {1}\n" +
				          "  VideoResolution: {2}\n" +
				          "  Codec: {3}\n" +
				          "  ScanType: {4}\n",
				          videoStream.BitRate, videoStream.FrameRate, videoStream.VideoResolution,
				          videoStream.Codec, videoStream.ScanType);
			}

			return msg + "\n============\n\n";

		}
		
		/// <summary>
		/// IsDisposed makes repeated calls do nothing. MediaSource is cleared after both sources
		/// are disposed, so it no longer points at either one when base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool releaseManagedResources)
		{
			if(IsDisposed)
				return;
			if(releaseManagedResources)
			{
				if(ShrinkingMediaSource != null)
					ShrinkingMediaSource.Dispose();
				if(RippingMediaSource != null)
					RippingMediaSource.Dispose();
				MediaSource = null;
			}
			base.Dispose(releaseManagedResources);
		}
	}
}
