/*
 * Works out display aspect ratios and overscan for video resolutions from a fixed table of
 * resolution, nominal aspect ratio and sample size. TryGetSampleSize finds the row matching both
 * resolution and nominal ratio. HasOverScan and GetRealDisplayAspectRatio then compute
 * width·sampleWidth / (height·sampleHeight) from that row. Only 4:3 and 16:9 are looked up; other
 * ratios and resolutions missing from the table fall back to simpler rules.
 */
using System;
using System.Windows;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public static class VMDHelper
    {
        /// <summary>
        /// One table row: frame resolution, nominal display ratio, and the sample size whose
        /// width/height scales the pixel ratio.
        /// </summary>
        private class OverScanItem
        {
            public Size res;
            public NEE.TLAspectRatio ar;
            public Size pixel;

            public OverScanItem(Size res, NEE.TLAspectRatio ar, Size pixel)
            {
                this.res = res;
                this.ar = ar;
                this.pixel = pixel;
            }
        }

        /// <summary>
        /// Rows are matched by exact Size equality and the first match wins. Resolutions such as
        /// 720x576 appear with both 4:3 and 16:9, so the ratio selects the row.
        /// </summary>
        private static VMDHelper.OverScanItem[] OverScanDict = new VMDHelper.OverScanItem[]
        {
             new VMDHelper.OverScanItem( new Size(1280, 720), NEE.TLAspectRatio.TLAspectRatio_16x9, new Size(1,1) ),
             new VMDHelper.OverScanItem( new Size(1920, 1080), NEE.TLAspectRatio.TLAspectRatio_16x9, new Size(1,1) ),
             new VMDHelper.OverScanItem( new Size(640, 480), NEE.TLAspectRatio.TLAspectRatio_4x3, new Size(1,1) ),
             new VMDHelper.OverScanItem( new Size(720, 576),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(12,11)),
             new VMDHelper.OverScanItem( new Size(352, 288),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(12,11)),
             new VMDHelper.OverScanItem( new Size(720, 480),  NEE.TLAspectRatio.TLAspectRatio_4x3  , new Size(10,11)),
             new VMDHelper.OverScanItem( new Size(352, 240),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(10,11)),
             new VMDHelper.OverScanItem( new Size(720, 576),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(16,11)),
             new VMDHelper.OverScanItem( new Size(528, 576),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(16,11)),
             new VMDHelper.OverScanItem( new Size(720, 480),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(40,33)),
             new VMDHelper.OverScanItem( new Size(528, 480),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(40,33)),
             new VMDHelper.OverScanItem( new Size(352, 576),  NEE.TLAspectRatio.TLAspectRatio_4x3  , new Size(24,11)),
             new VMDHelper.OverScanItem( new Size(480, 576),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(24,11)),
             new VMDHelper.OverScanItem( new Size(352, 480),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(20,11)),
             new VMDHelper.OverScanItem( new Size(480, 480),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(20,11)),
             new VMDHelper.OverScanItem( new Size(352, 576),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(32,11)),
             new VMDHelper.OverScanItem( new Size(352, 480),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(80,33)),
             new VMDHelper.OverScanItem( new Size(480, 576),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(18,11)),
             new VMDHelper.OverScanItem( new Size(480, 480),  NEE.TLAspectRatio.TLAspectRatio_4x3 , new Size(15,11)),
             new VMDHelper.OverScanItem( new Size(528, 576),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(64,33)),
             new VMDHelper.OverScanItem( new Size(528, 480),  NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(160,99)),
             new VMDHelper.OverScanItem( new Size(1440, 1080),NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(4,3)),
             new VMDHelper.OverScanItem( new Size(1280, 1080),NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(3,2)),
             new VMDHelper.OverScanItem( new Size(960, 1080),NEE.TLAspectRatio.TLAspectRatio_16x9 , new Size(2,1))
        };

        // closeness check for scaling factor
        public static Boolean HasOverScan(Size res, NEE.TLAspectRatio dar)
        {
            // True only for a 4:3 or 16:9 resolution found in the table whose computed ratio is
            // not close to the nominal constant. For example, 720x576 at 4:3 with 12:11 gives
            // 8640/6336 ≈ 1.364, which AreClose compares with the 4:3 constant. Resolutions
            // missing from the table report no overscan.
            if (dar == NEE.TLAspectRatio.TLAspectRatio_4x3 || dar == NEE.TLAspectRatio.TLAspectRatio_16x9)
            {
                Size pixel;

                if (TryGetSampleSize(res, dar, out pixel))
                {
                    // check overscan
                    double p = (res.Width * pixel.Width ) / (res.Height * pixel.Height);

                    double displayAr = (dar == NEE.TLAspectRatio.TLAspectRatio_4x3) ? MovieProjectHelper.AspectRatio4x3 : MovieProjectHelper.AspectRatio16x9;

                    if (MovieProjectHelper.AreClose(displayAr, p))
                        return false;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the table ratio when a row exists: 720x480 at 16:9 with 40:33 gives 28800/15840 ≈
        /// 1.818. A 4:3 or 16:9 resolution missing from the table gets the nominal constant, and
        /// any other ratio gets plain width/height, so 1000x500 gives 2.
        /// </summary>
        public static Double GetRealDisplayAspectRatio(Size res, NEE.TLAspectRatio dar)
        {
            double ret;
            if (dar == NEE.TLAspectRatio.TLAspectRatio_4x3 || dar == NEE.TLAspectRatio.TLAspectRatio_16x9)
            {
                Size pixel;

                if (TryGetSampleSize(res, dar, out pixel))
                {
                    return (res.Width * pixel.Width) / (res.Height * pixel.Height);
                }
            }

            ret = 1;

            if (dar == NEE.TLAspectRatio.TLAspectRatio_4x3 || dar == NEE.TLAspectRatio.TLAspectRatio_16x9)
            {
                ret = (dar == NEE.TLAspectRatio.TLAspectRatio_4x3) ? MovieProjectHelper.AspectRatio4x3 : MovieProjectHelper.AspectRatio16x9;
            }
            else
            {
                ret = (double)res.Width/ (double)res.Height;
            }
            return ret;
        }

        /// <summary>
        /// Linear scan of the table; pixel is 1x1 whenever no row matches both resolution and
        /// ratio.
        /// </summary>
        private static bool TryGetSampleSize(Size res, NEE.TLAspectRatio ar, out Size pixel)
        {
            pixel = new Size(1, 1);
            foreach (VMDHelper.OverScanItem o in VMDHelper.OverScanDict)
            {
                if (o.res == res && o.ar == ar)
                {
                    pixel = o.pixel;
                    return true;
                }
            }
            return false;
        }
    }
}
