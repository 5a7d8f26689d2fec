/*
 * Common frame rates as double constants, in frames per second, ranging from 8 to 60.
 */
namespace Ellemex.Recode.Helper.JobProcessing
{
    public static class PredefinedFrameRates
    {
        public const double Type_8 = 8;
        public const double Type_12 = 12;
        public const double Type_15 = 15;
        public const double Type_20 = 20;
        /// <summary>
        /// Fractional rates are rounded decimals, for example 23.976 rather than the exact
        /// 24000/1001.
        /// </summary>
        public const double Type_23_97 = 23.976;
        public const double Type_24 = 24;
        public const double Type_25 = 25;
        public const double Type_29_97 = 29.97;
        public const double Type_30 = 30;
        public const double Type_50 = 50;
        public const double Type_59_94 = 59.94;
        public const double Type_60 = 60;

    }
}
