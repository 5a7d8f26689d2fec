/*
 * Computes an output video resolution from a profile and a source stream, then pushes it to the
 * encoder. GetResolutionValues turns the profile's resolution choice into a target size.
 * SetCorrectedResolution first adjusts the source size for the parent container's crop and for
 * rotation, then gets that target. It fits the target within the encoder's and master profile's
 * limits while keeping the aspect, snaps it to values the encoder accepts, and writes it to the
 * encoder and the profile.
 */
using System;
using System.Linq;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Helper;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;

namespace Ellemex.Recode.Encoding
{
    /// <summary>
    /// Resolution Helper class
    /// </summary>
    public static class ResolutionHelper
    {
		/// <summary>
		/// Gets the resolution values.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <param name="sourceRes">The sourceRes.</param>
		/// <returns></returns>
		public static Resolution GetResolutionValues(this RecodeBaseProfile profile, Resolution sourceRes)
		{
			Resolution newRes;

			// Same-as-source copies the source size, or gives 0x0 when there is no source.
			if (profile.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.SameAsSource)
			{
				if (sourceRes != null)
				{
					newRes = new Resolution(sourceRes.Horizontal, sourceRes.Vertical);
				}
				else
				{
					newRes = new Resolution(0, 0);
				}
			}
			else if (profile.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.Custom)
			{
				// Custom uses the profile's X and Y, and any zero side is taken from the source;
				// for example, 1280x0 on a 1920x1080 source gives 1280x1080.
				newRes = new Resolution(profile.ResolutionX, profile.ResolutionY);
				if (sourceRes != null)
				{
					if (newRes.Horizontal == 0)
					{
						newRes.Horizontal = sourceRes.Horizontal;
					}
					if (newRes.Vertical == 0)
					{
						newRes.Vertical = sourceRes.Vertical;
					}
				}
			}
			else
			{
				// Preset IDs hold width*10000+height; for example, 12800720 gives 1280 and 720.
				int num = profile.ResolutionID.NumValue;
				newRes = new Resolution(num / 10000, num % 10000);
			}

			return newRes;
		}

        /// <summary>
        /// Sets the corrected resolution.
        /// </summary>
        /// <param name="encoder">The encoder.</param>
        /// <param name="profile">The write profile.</param>
        /// <param name="masterProfile"></param>
        /// <param name="videoStream">The video stream.</param>
        /// <param name="rotate">The rotate.</param>
        public static Resolution SetCorrectedResolution(this IEncoder encoder, RecodeBaseProfile profile, RecodeBaseProfile masterProfile, IVideoStream videoStream, int rotate)
        {
			Resolution newRes = new Resolution(0, 0);

			try
            {
                // The crop comes from the stream's parent container. A stream with no such parent
                // is treated as uncropped.
                var parent = (videoStream as IItem).Parent as IStreamContainer;
                CropRect cropRect = (parent != null) ? parent.Crop : new CropRect();
                bool isCropped = !cropRect.IsEmpty;
                Resolution sourceRes = new Resolution(videoStream.VideoResolution.Horizontal, videoStream.VideoResolution.Vertical);

                if (isCropped)
                {
                    // The crop margins are subtracted; for example, 1920x1080 with 140 at top and
                    // bottom gives 1920x800.
                    sourceRes.Horizontal = sourceRes.Horizontal - (cropRect.Right + cropRect.Left);
                    sourceRes.Vertical = sourceRes.Vertical - (cropRect.Top + cropRect.Bottom);
                }

				// Quarter turns swap width and height.
				if (rotate == 90 || rotate == 270)
				{
					sourceRes = new Resolution(sourceRes.Vertical, sourceRes.Horizontal);
				}

                var horizontalWidth = encoder.Video.Width;
                var verticalScaling = encoder.Video.Height;
				var pixelAspect = encoder.Video.SquarePixelsOnly;

                newRes = profile.GetResolutionValues(sourceRes);

                bool pixelAspectIsSquare = (isCropped && pixelAspect.Value) || (pixelAspect.IsSupported && pixelAspect.Value);
                // The aspect used for fitting is the stream's display aspect when pixels are
                // square, that aspect is nonzero and there is no crop; it is inverted for quarter
                // turns. Otherwise the aspect is the ratio of the adjusted source size.
                double realAspect = (pixelAspectIsSquare && (videoStream.AspectRatio != 0.0) && !isCropped) ?
                    ((rotate == 90 || rotate == 270) ? 1.0 / videoStream.AspectRatio : videoStream.AspectRatio) :
                    ((double)sourceRes.Horizontal / (double)sourceRes.Vertical);

                int maxWidth = NumericPropertiesHelper.GetMaxValue(horizontalWidth, newRes.Horizontal);
                int maxHeight = NumericPropertiesHelper.GetMaxValue(verticalScaling, newRes.Vertical);

                if ((profile.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.SameAsSource) ||
                    (profile.ResolutionID.ID == Ellemex.Recode.CommonContracts.Encoding.Resolution.Custom))
                {
                    // For same-as-source and custom sizes, the master profile's preset list also
                    // caps width and height separately. Each cap is the largest width or height
                    // found among the packed IDs.
                    if (masterProfile != null)
                    {
                        if (masterProfile.ResolutionID.SupportedIDs.Any())
                        {
                            maxWidth = Math.Min(maxWidth, masterProfile.ResolutionID.SupportedIDs.Max(o => ((int)o) / 10000));
                        }
                        if (masterProfile.ResolutionID.SupportedIDs.Any())
                        {
                            maxHeight = Math.Min(maxHeight, masterProfile.ResolutionID.SupportedIDs.Max(o => ((int)o) % 10000));
                        }
                    }
                }
                
                // If the target exceeds a limit, it is scaled to the binding side while keeping
                // realAspect. With limits of 1280x720 and a 4:3 aspect, 1280/1.333 = 960 > 720, so
                // the height becomes 720 and the width 960.
                if (maxWidth < newRes.Horizontal || maxHeight < newRes.Vertical)
                {
                    if (((double)maxWidth / realAspect) <= maxHeight)
                    {
                        newRes.Horizontal = maxWidth;
                        newRes.Vertical = (int)(newRes.Horizontal / realAspect);
                    }
                    else
                    {
                        newRes.Vertical = maxHeight;
                        newRes.Horizontal = (int)(newRes.Vertical * realAspect);
                    }
                }

                // Make sure, the aspect selection is taken into account
                if ((profile.AspectRatioID.ID == Ellemex.Recode.CommonContracts.Encoding.AspectSelection.TakeSourceAspectAndPixel) && (pixelAspectIsSquare))
                {
                    // The wider side is trimmed so the size matches realAspect; for example,
                    // 1280x720 with a 4:3 aspect becomes 960x720.
                    if (((double)newRes.Horizontal / (double)newRes.Vertical) > realAspect)
                    {
                        newRes.Horizontal = (int)(newRes.Vertical * realAspect);
                    }
                    else
                    {
                        newRes.Vertical = (int)(newRes.Horizontal / realAspect);
                    }
                }

                // Each side is replaced by NumericPropertiesHelper's best match among the values
                // of the encoder's width or height property.
                newRes.Horizontal = NumericPropertiesHelper.GetBestMatchingValue(horizontalWidth, newRes.Horizontal, false);
                newRes.Vertical = NumericPropertiesHelper.GetBestMatchingValue(verticalScaling, newRes.Vertical, false);
                
                // The profile records a side only when the encoder accepted it.
                if (horizontalWidth.SetValueIfSupported(newRes.Horizontal))
                {
                    profile.ResolutionX = newRes.Horizontal;
                }

                if (verticalScaling.SetValueIfSupported(newRes.Vertical))
                {
                    profile.ResolutionY = newRes.Vertical;
                }
            }
            catch (Exception)
            {
            }
			// After an exception this returns newRes as it stood, which is 0x0 if the failure came
			// before the target was computed.
			return newRes;
        }
    }
}
