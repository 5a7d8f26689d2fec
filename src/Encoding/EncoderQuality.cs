/*
 * Estimates video quality from encoder settings. A quality factor is the bitrate divided by width
 * × height × framerate, and per-encoding tables give four preset factors plus low and too-high
 * thresholds. VideoProperties snapshots an encoder's size, framerate, encoding and bitrate range.
 * It intersects that range with the threshold bitrates, or for H.264 video-list sources with a
 * per-resolution maximum, to get a subrange. A quality value in [0,1] is then mapped linearly into
 * that subrange and back. The extension methods build a fresh VideoProperties from an encoder's
 * video settings for one-off conversions.
 */
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.Generic;



namespace Ellemex.Recode.Encoding
{
    /// <summary>
    /// Class which contains functionality regarding quality estimation of video encoding.
    /// 
    /// The factors in this class are based upon extensive analysis of encoding and evaluating the
    /// quality perceived by a human regarding its quality.
    /// 
    /// Natural language description of what quality factors represent:
    /// 
    /// 0       Video quality is equal to the quality of an image compressed to 5% of its original file size
    /// 0.2     .. 10%
    /// 0.4     .. 15%
    /// 0.6     .. 20%
    /// 0.8     .. 25%
    /// 1       Video quality is equal to the quality of an image compressed to 30% of its original file size
    /// 
    /// This quality factor estimates the percentage of the original size of a picture, which would have
    /// a comparable image quality. That is, the higher the quality factor, the higher the image size
    /// of an image which would have a comperable quality. The function of the quality factor is chosen such
    /// that the visual noise which is percieved by a human is constant, when the quality factor is constant
    /// for a different resolutions.
    /// 
    /// Four different quality presets are avaialble, each mapping to a quality factor.
    /// Also, the factors for the aforementioned encodings are given.
    /// 
    /// DVD:           MPEG2
    /// Numbers:       
    /// Low            0.2
    /// Moderate       0.22
    /// Good           0.26
    /// Very Good      0.4
    /// 
    /// Video Quality: H.263
    /// 
    /// Low            0.06
    /// Moderate       0.1
    /// Good           0.18
    /// Very Good      0.24
    /// 
    /// Web Video:     FlashVideo
    /// 
    /// Low            0.34
    /// Moderate       0.4
    /// Good           0.64
    /// VeryGood       0.78
    /// 
    /// Compact Disk:  MPEG1
    /// 
    /// Low            0.09
    /// Moderate       0.15
    /// Good           0.22
    /// VeryGood       0.28
    /// 
    /// Movie Quality: H.264
    /// 
    /// Low            0.13
    /// Moderate       0.17
    /// Good           0.24
    /// VeryGood       0.3
    /// 
    /// </summary>
    public static class EncoderQuality
    {
        //
        // Quality Factor Definitions
        //

        /// <summary>
        /// Quality factors for the quality presets
        /// </summary>
        public class QualityFactors
        {
            /// <summary>
            /// Indexed by the integer value of QualityFactor, so the array must hold at least four
            /// entries in the order Low, Moderate, Good, VeryGood.
            /// </summary>
            private double[] _qualityFactors;

            public QualityFactors(double[] qualityFactors)
            {
                _qualityFactors = qualityFactors;
            }

            /// <summary>
            /// The enum is cast straight to an array index, so QualityFactor.Default reads index 2,
            /// the same entry as Good.
            /// </summary>
            public double this[QualityFactor qualityFactor] { get { return _qualityFactors[(int)qualityFactor]; } }
            

            public double Low { get { return this[QualityFactor.Low]; } }
            public double Moderate { get { return this[QualityFactor.Moderate]; } }
            public double Good { get { return this[QualityFactor.Good]; } }
            public double VeryGood { get { return this[QualityFactor.VeryGood]; } }      
        }

        /// <summary>
        /// Default shares the underlying value 2 with Good, so the two are equal when compared or
        /// used as keys.
        /// </summary>
        public enum QualityFactor
        {
            Low = 0,
            Moderate = 1,
            Good = 2,
            VeryGood = 3,
            Default = 2,
        }

        /// <summary>
        /// ThresholdLow and ThresholdTooHigh are quality factors; VideoProperties turns them into
        /// the lowest and highest bitrates of the subrange before the encoder's own limits are
        /// applied.
        /// </summary>
        public class QualityValues
        {
            public QualityValues(double[] qualityFactors,
                                 double thresholdLow,
                                 double tresholdTooHigh)
            {
                QualityFactors = new QualityFactors(qualityFactors);
                ThresholdLow = thresholdLow;
                ThresholdTooHigh = tresholdTooHigh;
            }

            public QualityFactors QualityFactors { get; private set; }
            public double ThresholdLow { get; private set; }
            public double ThresholdTooHigh { get; private set; }
        }
            
        /// <summary>
        /// Keys are the encodings VideoProperties can rate; an encoding missing here leaves
        /// Qualities null and makes GetQualityFactorForQualityPreset throw. H264HP carries the same
        /// numbers as H264, but the per-resolution maximum override applies only to H264.
        /// </summary>
        public static readonly Dictionary<VideoEncoding, QualityValues> EncodingQualityMap = new Dictionary<VideoEncoding, QualityValues>
        {
            {VideoEncoding.MPEG2,     new QualityValues(new double[]{0.2, 0.22, 0.26, 0.4},    0.021, 0.42)},   
            {VideoEncoding.H263,      new QualityValues(new double[]{0.06, 0.1, 0.18, 0.24},   0.007, 0.25)},    
            {VideoEncoding.FlashVideo,new QualityValues(new double[]{0.34, 0.4, 0.64, 0.78},   0.035, 0.8)},    
            {VideoEncoding.MPEG1,     new QualityValues(new double[]{0.09, 0.15, 0.22, 0.28},  0.01, 0.3)},     
            {VideoEncoding.H264,      new QualityValues(new double[]{0.13, 0.17, 0.24, 0.3},   0.015, 0.33)},
            {VideoEncoding.H264HP , new QualityValues(new double[]{0.13, 0.17, 0.24, 0.3},   0.015, 0.33)}
        };

        /// <summary>
        /// Each preset maps to a value between 0 and 1. Default has no key of its own: because it
        /// equals Good, a lookup by Default finds the Good entry, 0.6.
        /// </summary>
        public static readonly Dictionary<QualityFactor, double> EncodingVBRQualityMap = new Dictionary<QualityFactor, double>
        {
            { QualityFactor.Low, 0.2 },
            { QualityFactor.Moderate, 0.5 },
            { QualityFactor.Good, 0.6 },
            { QualityFactor.VeryGood, 0.8 }
        };

        /// <summary>
        /// Keys use the "WidthxHeight" form built in GetBitrateQualityRanges, so an exact match
        /// needs the same digits with a lowercase x. The pairs repeat those in
        /// ListH264ResolutionItems.
        /// </summary>
        public static readonly Dictionary<string, int> H264EncodingMaxBitrateMap = new Dictionary<string, int>
        {
            {"176x144",  768000},
            {"320x240",  4000000},
            {"480x272",  4000000},
            {"480x320",  4000000},
            {"640x480",  6000000},
            {"720x480",  8000000},
            {"720x576",  8000000},
            {"800x480",  9000000},
            {"960x640",  10000000},
            {"1024x768", 11000000},
            {"1280x720", 12000000},
            {"1440x1080",15000000},
            {"1920x1080",21000000},
        }; 

        /// <summary>
        /// Sorted by ascending width; GetClosestMaxBitrate relies on list positions, because
        /// SizeChecker records indices rather than sizes.
        /// </summary>
        private static readonly List<H264Resolution> ListH264ResolutionItems = new List<H264Resolution> {
            // Res, Recommended Bitrate
            new H264Resolution (176, 144, 768000),
            new H264Resolution (320, 240, 4000000),
            new H264Resolution(480, 272, 4000000),
            new H264Resolution(480, 320, 4000000 ),
            new H264Resolution(640, 480, 6000000),
            new H264Resolution (720, 480,8000000 ),
            new H264Resolution (720, 576, 8000000 ),
            new H264Resolution(800, 480, 9000000 ),
            new H264Resolution(960, 640, 10000000),
            new H264Resolution(1024, 768,11000000 ),
            new H264Resolution(1280, 720, 12000000 ),
            new H264Resolution(1440, 1080,15000000 ),
            new H264Resolution(1920, 1080, 21000000 )
        };

        /* 
         * Function to dynamic calculate the bitrate
         */
        public static int GetClosestMaxBitrate(int x, int y)
        {
            // Width candidates must exceed 92% of x and height candidates 82% of y. Example: for
            // 1000×700, widths above 920 are the entries from 960 upward, and heights above 574
            // start at 576. The common entries are 960×640 (score 0.04 + 0.086), 1024×768 (0.024 +
            // 0.097) and larger ones. 1024×768 scores lowest, so 11000000 is returned.
            SizeChecker ch092 = new SizeChecker(x, 0.92);
            SizeChecker ch082 = new SizeChecker(y, 0.82);
            
            // Walks from the largest entry down, so each accepted or fallback list holds higher
            // indices first.
            for (int i = ListH264ResolutionItems.Count-1; i >= 0; i--)
            {
                ch092.Check(ListH264ResolutionItems[i].X, i);
                ch082.Check(ListH264ResolutionItems[i].Y, i);
            }

            // Each list holds the indices above its ratio. If there are none, it holds the indices
            // that share the largest value below the ratio.
            List<int> l092 = ch092.GetResult();
            List<int> l082 = ch082.GetResult();

            // find matching idx
            int bestIdx = -1;
            // Starts far above any reachable score, so the first common index always replaces it.
            double bestVal = 10000;

            foreach (int val in l092)
            {
                // Only entries that pass both the width and the height check are scored. The score
                // is the summed relative deviation of each side from the requested size.
                if (l082.Contains(val))
                {
                    // x found in second list
                    double tval = Math.Abs(((double)ListH264ResolutionItems[val].X / (double)x) - 1) + Math.Abs(((double)ListH264ResolutionItems[val].Y / (double)y) - 1);
                    // A strict comparison keeps the first of equal scores, which is the higher
                    // index because of the list order.
                    if (tval < bestVal)
                    {
                        bestIdx = val;
                        bestVal = tval;
                    }
                }
            }

            // Reached when the width and height lists have no index in common; the caller then
            // keeps its own maximum.
            if (bestIdx < 0)
            {
                return -1;
            }
            else
            {
                return ListH264ResolutionItems[bestIdx].Bitrate;
            }
        }


        //
        // Bitrate subrange definition
        //

        /// <summary>
        /// Bitrate Subrange class. A bitrate subrange is constructed by intersecting the bitrate range which is
        /// supported by an encoder with the bitrate range which maps to the range between (very) low and 
        /// (very) high quality.
        /// </summary>
        public class Subrange
        {
            public Subrange(int min, int max)
            { 
                Min = min; 
                Max = max; 
            }

            public int Min { get; private set; }
            public int Max { get; private set; }

            public override String ToString()
            {
                return String.Format("Min: {0}, Max: {1}", Min, Max);
            }
        }

        public class VideoProperties
        {
            /// <summary>
            /// Set only for PTT video encoders. Together with H264 encoding, it selects the
            /// per-resolution maximum in place of the PTT limits.
            /// </summary>
            bool isFromVideoList;
            /// <summary>
            /// -1 marks an unset limit; GetBitrateQualityRanges applies these only when they are
            /// zero or more.
            /// </summary>
            int bitrateLowFromPTT = -1;
            int bitrateHighFromPTT = -1;

            public VideoProperties(IVideoEncoder encoder)
            {
                // Unsupported properties become 0, which makes IsValid false. Factor and bitrate
                // calculations on such an instance then divide by zero or yield 0.
                Framerate = encoder.Framerate.IsSupported ? encoder.Framerate.Value : 0;
                Width = encoder.Width.IsSupported ? encoder.Width.Value : 0;
                Height = encoder.Height.IsSupported ? encoder.Height.Value : 0;
                // Falls back to MPEG1 when the encoding is unsupported or NoEncoding, so Qualities
                // is still found in EncodingQualityMap.
                Encoding = encoder.Encoding.IsSupported && encoder.Encoding.Value != VideoEncoding.NoEncoding ? encoder.Encoding.Value : VideoEncoding.MPEG1;

                if (encoder is Encoding.PTT.PttVideoEncoder)
                {
                    isFromVideoList = (encoder as Encoding.PTT.PttVideoEncoder).IsFromVideoList;
                }

                IsValid = Framerate != 0 && Width != 0 && Height != 0;

                QualityValues qv;
                // Qualities and BitrateRange may each end up null. Either one makes
                // GetBitrateQualityRanges return null, and the bitrate and quality conversions
                // then return 0 or the input unchanged.
                Qualities = EncodingQualityMap.TryGetValue(Encoding, out qv) ? qv : null;
                BitrateRange = encoder.Bitrate.IsSupported ? encoder.Bitrate.SupportedRange : null;
            }

            public Double Framerate { get; private set; }
            public Int32 Width { get; private set; }
            public Int32 Height { get; private set; }
            public VideoEncoding Encoding { get; private set; }
            public QualityValues Qualities { get; private set; }
            public SupportedValueRange<int> BitrateRange { get; private set; }

            public bool IsValid { get; private set; }

            /// <summary>
            /// Negative arguments leave the matching bound unrestricted. The limits are applied
            /// only when the encoder is not an H.264 video-list source.
            /// </summary>
            public void SetBitrateFromPTT(int bitrateLow, int bitrateHigh)
            {
                bitrateLowFromPTT = bitrateLow;
                bitrateHighFromPTT = bitrateHigh;
            }

            /// <summary>
            /// Example: H.264 at 1280×720 and 25 fps gives 23,040,000 pixels per second. The low
            /// threshold 0.015 gives 345,600 and the high threshold 0.33 gives 7,603,200. An
            /// encoder range of 100,000 to 20,000,000 is narrowed to 345,600 to 7,603,200.
            /// </summary>
            Subrange GetBitrateQualityRanges()
            {
                if (Qualities != null && BitrateRange != null)
                {
                    int min = Math.Max(BitrateRange.Min, GetBitrateForQualityFactor(Qualities.ThresholdLow));
                    int max = Math.Min(BitrateRange.Max, GetBitrateForQualityFactor(Qualities.ThresholdTooHigh));

                    // For H.264 video-list sources, the max is replaced outright, so it can exceed
                    // both the encoder's max and the threshold bitrate. The min from thresholds is
                    // kept.
                    if (isFromVideoList && Encoding == VideoEncoding.H264)
                    {
                        string key = String.Format("{0}x{1}", Width, Height);
                        int val = 0;

                        
                        // An exact resolution match uses the table value, for example 12000000 for
                        // 1280x720.
                        if (H264EncodingMaxBitrateMap.TryGetValue(key, out val))
                        {
                            max = val;
                        }
                        else
                        {
                            // Without an exact match, the nearest listed resolution decides. A
                            // result of -1 keeps the threshold-based max.
                            int val2 = GetClosestMaxBitrate(Width, Height);
                            max = (val2 > 0) ? val2 : max;
                        }
     
                    }
                    else
                    {
                        // PTT limits can only narrow the range: the larger min and the smaller max
                        // win.
                        if (bitrateLowFromPTT >= 0)
                            min = min > bitrateLowFromPTT ? min : bitrateLowFromPTT;

                        if (bitrateHighFromPTT >= 0)
                            max = max < bitrateHighFromPTT ? max : bitrateHighFromPTT;
                    }

                    return new Subrange(min, max);
                }
               
                    return null;
               
            }

            /// <summary>
            /// Function to adjust the standard qualityValue to the min-max-Bitrates of an encoder
            /// </summary>
            double GetAdjustedQualityValue(double qualityValue, OutputSizeTypes defaultOutputSizeType = OutputSizeTypes.Moderate)
            {
                // Without a subrange the value is returned unchanged. Otherwise the result stays
                // piecewise linear with 0 and 1 fixed, and 0.5 moved to the default preset's
                // position.
                Subrange bitrateRange = GetBitrateQualityRanges();
                if (bitrateRange == null)
                {
                    return qualityValue;
                }
           
                // Calculate point in [0;1] that maps to the default quality factor in the given BitrateRange
                double lowerFactor = (double)(GetBitrateForQualityFactor(GetQualityFactorForQualityPreset(Encoding, defaultOutputSizeType)) - bitrateRange.Min) / (bitrateRange.Max - bitrateRange.Min);
                // With the 345,600 to 7,603,200 range and Moderate (factor 0.24, bitrate
                // 5,529,600), lowerFactor is about 0.714. An input of 0.25 becomes about 0.357,
                // and 0.75 becomes about 0.857.
                double upperFactor = 1 - lowerFactor;


                // Map interval [0;0.5] onto [0; lowerFactor], [0.5;1] onto [lowerFactor; 1]
                double translatedQualityValue = qualityValue;

                if (translatedQualityValue <= 0.5)
                {
                    translatedQualityValue = translatedQualityValue / 0.5 * lowerFactor;
                }
                else
                {
                    translatedQualityValue = lowerFactor + (translatedQualityValue - 0.5) / 0.5 * upperFactor ;
                }
                return translatedQualityValue;
           
            }

            /// <summary>
            /// Maps a value in [0,1] linearly from subrange min to max. The input is not clamped,
            /// so values outside [0,1] give bitrates outside the subrange.
            /// </summary>
            int GetBitrateForQualityValueInternal(double qualityValue)
            {
                if (BitrateRange == null)
                {
                    return 0;
                }

                Subrange bitrateRange = GetBitrateQualityRanges();
                if (bitrateRange != null)
                {
                    // Calculate the bitrate
                    int bitrate = (int)((bitrateRange.Max - bitrateRange.Min) * qualityValue) + bitrateRange.Min;

                    // Rounding uses the encoder's step, not the subrange. A step of 0 returns 0 to
                    // avoid dividing by zero.
                    int step = BitrateRange.Step;
                    if (step == 0)
                    {
                        return 0;
                    }

                    // Integer arithmetic rounds to the nearest step multiple. Example: 345,600 to
                    // 7,603,200 at 0.5 gives 3,974,400, and with step 1000 this becomes (3,974,400
                    // + 500) / 1000 × 1000 = 3,974,000.
                    return (bitrate + step / 2) / step * step;
                }
                return 0;
            }

            /// <summary>
            /// Returns 0 when the encoder has no bitrate setting. Otherwise it uses the plain
            /// linear mapping of the internal method.
            /// </summary>
            public int GetBitrateForQualityValue(double qualityValue, OutputSizeTypes defaultOutputSizeType = OutputSizeTypes.Moderate)
            {
                if (BitrateRange == null)
                {
                    return 0;
                }

                return GetBitrateForQualityValueInternal(qualityValue);
            }

            /// <summary>
            /// Inverse of the linear mapping, clamped to [0,1]. Example: 3,974,000 in 345,600 to
            /// 7,603,200 gives about 0.49994. Returns 0 when no subrange exists.
            /// </summary>
            public double GetQualityValueForBitrate(int bitrate)
            {
                Subrange bitrateRange = GetBitrateQualityRanges();
                if (bitrateRange != null)
                {
                    if (bitrateRange.Min > bitrate)
                    {
                        return 0;
                    }
                    else if (bitrateRange.Max < bitrate)
                    {
                        return 1;
                    }

                    return (double)(bitrate - bitrateRange.Min) / (bitrateRange.Max - bitrateRange.Min);
                }
                return 0;
            }

            /// <summary>
            /// Calculates the bitrate which maps to the given quality factor.
            /// </summary>
            public int GetBitrateForQualityFactor(double qualityFactor)
            {
                // Quality factor × pixels per second, truncated toward zero. Example: 0.24 at
                // 1280×720 and 25 fps gives 5,529,600.
                return (int)(qualityFactor * Width * Height * Framerate);
            }

            /// <summary>
            /// Calculates the quality factor for the given encoding parameters (Width, Height, Framerate) and bitrate.
            /// </summary>
            public Double GetQualityFactorForBitrate(int bitrate)
            {
                // Exact inverse of GetBitrateForQualityFactor apart from truncation. It is
                // meaningful only when IsValid, since a zero size or framerate makes it infinite
                // or NaN.
                return (double)bitrate / Width / Height / Framerate;
            }
        }

        /// <summary>
        /// Calculates the quality factor for the given encoding and user specified output quality.
        /// </summary>
        public static double GetQualityFactorForQualityPreset(VideoEncoding encoding, OutputSizeTypes quality)
        {
            QualityValues qualityValues;
            if (EncodingQualityMap.TryGetValue(encoding, out qualityValues))
            {
                // Presets are shifted by one level: Lowest uses the Low factor, and Good uses the
                // VeryGood factor. Example: H264 with Moderate gives 0.24. Any other
                // OutputSizeTypes value throws.
                switch (quality)
                {
                    case OutputSizeTypes.Lowest:
                        return qualityValues.QualityFactors.Low;
                    case OutputSizeTypes.Low:
                        return qualityValues.QualityFactors.Moderate;
                    case OutputSizeTypes.Moderate:
                        return qualityValues.QualityFactors.Good;
                    case OutputSizeTypes.Good:
                        return qualityValues.QualityFactors.VeryGood;
                    default:
                        throw new ArgumentException("Invalid quality");
                }
            }
            else
            {
                throw new ArgumentException("Invalid encoding");
            }
        }

        /// <summary>
        /// On an invalid VideoProperties the out value is (0,0) and false is returned. Otherwise
        /// each bitrate is clamped into [0,1] separately, so a reversed pair stays reversed.
        /// </summary>
        public static bool GetMinMaxQualityValues(VideoProperties videoProps, Tuple<int, int> minMaxBitrates, out Tuple<double, double> minMaxQualityValues)
        {
            minMaxQualityValues = new Tuple<double, double>(0, 0);
            if (!videoProps.IsValid)
            {
                return false;
            }
            minMaxQualityValues = new Tuple<double, double>(videoProps.GetQualityValueForBitrate(minMaxBitrates.Item1),
                                                            videoProps.GetQualityValueForBitrate(minMaxBitrates.Item2));
            return true;
        }

        /// <summary>
        /// The bitrate range comes from the job's default encoder, not from videoProps. videoProps
        /// only gates the call through IsValid.
        /// </summary>
        public static bool GetMinMaxBitrates(MediaContentJobVM jobViewModel, VideoProperties videoProps, out Tuple<int, int> minMaxBitrates)
        {
            minMaxBitrates = new Tuple<int, int>(0, 0);

            if (!videoProps.IsValid)
            {
                return false;
            }
            // Calculate min and max bitrate


            int minBitrate = 0;
            int maxBitrate = 0;

            // An unsupported bitrate returns false with (0,0), even though IsValid passed.
            var bitrateProp = jobViewModel.Encoder.Default.Video.Bitrate;

            if (!bitrateProp.IsSupported)
            {
                return false;
            }

            var currentVideoformat = jobViewModel.CurrentMasterProfileInfo.VideoFormatID.ID;
            var supportedRange = bitrateProp.SupportedRange;
            minBitrate = supportedRange.Min;
            maxBitrate = supportedRange.Max;


            // A profile limitation can only tighten the range, raising the min or lowering the max
            // for the current video format.
            if (jobViewModel.CurrentMasterProfileInfo.HasBitrateLimitation(currentVideoformat))
            {
                var limit = jobViewModel.CurrentMasterProfileInfo.GetBitrateLimitation(currentVideoformat);
                if (limit.Item1 > minBitrate)
                {
                    minBitrate = limit.Item1;
                }

                if (limit.Item2 < maxBitrate)
                {
                    maxBitrate = limit.Item2;
                }
            }

            minMaxBitrates = new Tuple<int, int>(minBitrate, maxBitrate);

            return true;
        }
    }

    /// <summary>
    /// Holds one resolution with its recommended maximum bitrate. The fields are public and
    /// mutable, and GetClosestMaxBitrate reads them by list index.
    /// </summary>
    public struct H264Resolution
    {
        public int X;
        public int Y;
        public int Bitrate;


        public H264Resolution(int x, int y, int bitrate)
        {
            X = x;
            Y = y;
            Bitrate = bitrate;
        }
    }
    /* 
     * Helper class to do the needed checks. 
     */
    public class SizeChecker
    {
        /// <summary>
        /// The requested size that each candidate is divided by. Zero yields infinite or NaN
        /// ratios.
        /// </summary>
        private int value;
        private double minRatio;
        /// <summary>
        /// Starts at -1 so that the first candidate below the ratio always becomes the fallback.
        /// </summary>
        private int maxValue;
        private List<int> accepted;
        private List<int> fallback;

        public SizeChecker(int currentValue, double currentMinRatio)
        {
            this.value = currentValue;
            this.minRatio = currentMinRatio;
            maxValue = -1;
            accepted = new List<int>();
            fallback = new List<int>();
        }

        /// <summary>
        /// A candidate is accepted when candidate / value is above minRatio, so any larger
        /// candidate also passes. Otherwise only indices carrying the largest rejected value are
        /// kept. A new larger value clears the fallback, and equal values are added to it.
        /// </summary>
        public void Check(int checkVal, int idx)
        {
            if (((double)checkVal / (double)this.value) > this.minRatio)
            {
                accepted.Add(idx);
            }
            else if (checkVal > maxValue)
            {
                maxValue = checkVal;
                fallback.Clear();
                fallback.Add(idx);
            }
            else if (checkVal == maxValue)
            {
                fallback.Add(idx);
            }
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. Fallback indices are used only if nothing
        /// was accepted.
        /// </summary>
        public List<int> GetResult()
        {
            return (accepted.Count > 0 ? accepted : fallback);
        }
    }

    public static class EncoderQualityExtensions
    {
        // Calculates the quality value which maps to the bitrate of an encoder
        public static double GetQualityValue(this IEncoder encoder, EncoderQuality.VideoProperties videoProperties = null)
        {
            // Returns 0 when the encoder has no bitrate. A supplied VideoProperties is used as is
            // and may describe different settings than this encoder.
            var bitrateProp = encoder.Video.Bitrate;
            if (bitrateProp.IsSupported)
            {
                // When no VideoProperties is supplied, a new one is built, so any PTT limits set
                // through SetBitrateFromPTT elsewhere are not applied.
                return (videoProperties ?? new EncoderQuality.VideoProperties(encoder.Video)).GetQualityValueForBitrate(bitrateProp.Value);
            }
            return 0;

        }

        /// <summary>
        /// Builds a new VideoProperties on each call, so PTT limits are not applied.
        /// defaultOutputSizeType is passed to GetBitrateForQualityValue, which does not use it in
        /// its calculation.
        /// </summary>
        public static int QualityValueToBitrate(this IEncoder encoder, double qualityValue, OutputSizeTypes defaultOutputSizeType =  OutputSizeTypes.Moderate)
        {
            return new EncoderQuality.VideoProperties(encoder.Video).GetBitrateForQualityValue(qualityValue, defaultOutputSizeType);
        }

        /// <summary>
        /// Calculates the bitrate which maps to the given quality factor.
        /// </summary>
        public static int QualityFactorToBitrate(this IEncoder encoder, double qualityFactor)
        {
            // Depends only on the encoder's current width, height and framerate. An unsupported
            // property counts as 0 and yields 0.
            return new EncoderQuality.VideoProperties(encoder.Video).GetBitrateForQualityFactor(qualityFactor);
        }    
    }
}
