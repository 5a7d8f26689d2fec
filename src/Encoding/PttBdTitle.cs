/*
 * Exposes a Blu-ray title's estimated compressed size and its auto-detected crop. The crop is
 * found once: the code walks up the item tree to the owning PttBdMediaSource, asks its disc for
 * the title's file path, runs a FileAnalysis on that file and caches the result in
 * _originalCropRect.
 */
using System;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding.PTT.Helpers;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using NMTTranscoderLib;
using OptionsHelper = Ellemex.Recode.Helper.OptionsHelper;

namespace Ellemex.Recode.Encoding
{
	/// <summary>
	/// Represents a Title on Blu-Ray Disc, holds video stream and audio stream Item
	/// </summary>
	class PttBdTitle : PttBdStreamContainer
	{
		/// <summary>
		/// Cached crop. Null means detection has not produced a result yet, so the next
		/// GetTitleCropping call tries again.
		/// </summary>
		protected CropRect _originalCropRect;

		public PttBdTitle(INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex)
			: base(_configurator, parent, previous, internalIndex) 
		{
		}

		#region IMediaItem Members

		public long CompressedSize { get; protected set; }

		public void UpdateEstimatedSize(bool reset)
		{
			try
			{
				// A reset clears the size. Otherwise the size is re-estimated from the item
				// options, and any failure also gives 0. Listeners are notified in every case.
				if (reset)
					CompressedSize = 0;
				else
				{
					INMTranscoderOptions options = PttConfigurator.GetItemOptions();
					if (options != null)
					{
						CompressedSize = OptionsHelper.GetEstimatedSize(options);
						System.Runtime.InteropServices.Marshal.ReleaseComObject(options);
					}
				}
			}
			catch (Exception)
			{
				CompressedSize = 0;
			}

			ReportPropertyChanged("CompressedSize");
		}

		public override CropRect GetAutoDetectedCrop()
		{
			GetTitleCropping(InternalIndex, 0);

			return _originalCropRect ?? new CropRect();
		}
		#endregion

		protected void GetTitleCropping(int title, int angle)
		{
			if (_originalCropRect == null)
			{
				IItem item = this;

				// Climbs the Parent links until it reaches the media source. If no media source is
				// found, the cache stays null.
				while (item != null && !(item is PttBdMediaSource))
					item = item.Parent;

				var mediaSource = item as PttBdMediaSource;
				if (mediaSource != null && mediaSource.VideoBD != null)
				{
					int duration = 0;
					try
					{
						string sFilePath;
						mediaSource.VideoBD.GetTitleInfo(title, angle, out duration, out sFilePath);
						var fa = new FileAnalysis(sFilePath);
						fa.Start();

						_originalCropRect = fa.CropRectangle;
					}					
					catch
					{
						// A failed title lookup or analysis caches an empty crop, so detection is
						// not repeated.
						_originalCropRect = new CropRect();
					}
				}
			}
		}
	}
}
