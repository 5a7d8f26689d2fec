/*
 * Maps an integer amplification factor in thousandths to a slider position and back with the curve
 * a + b·e^(c·x); the two methods are inverses of each other.
 */
using System;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// Amplification factor helper, which maps the slider range [0,1] exponentially onto the amp factor (in thousandths), so that the middle of the slider corresponds to the neutral factor 1000.
    /// </summary>
    internal static class AmpFactorHelper
    {
        const double _a = -1000.0 / 3.0;
        const double _b = 1000.0 / 3.0;
        const double _c = 2.772588722239781; // = ln(16), so that 0 corresponds to 0, 0.5 to 1,000 and 1 to 5,000


        /// <summary>
        /// Converts from the amp factor range ([0,5,000]) towards the slider value range ([0,1])
        /// </summary>
        public static Double ToSliderRange(int v)
        {
            // Traced for 1000: (1000 + 333.3) / 333.3 = 4, and ln 4 / ln 16 = 0.5, the slider
            // midpoint.
            return Math.Log((v - _a) / _b) / _c;
        }

        
        /// <summary>
        /// Converts the given slider value into an amp factor: [0,5,000]. So basically it "inverts" #ToSliderRange(int)
        /// </summary>
        public static int FromSliderRange(double v)
        {
            // Rounded to the nearest integer before the cast.
            return (int)Math.Round(_a + _b * Math.Exp(_c * v));
        }
    }
}
