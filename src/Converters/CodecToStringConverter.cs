/*
 * Turns codec identifier strings into readable display names for one-way bindings. Convert looks
 * the incoming string up in one static table shared by every instance. It returns the table's name
 * when the identifier is found and the input unchanged when it is not, so unknown codecs still
 * show something. ConvertBack is not implemented.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;

    #endregion

    internal class CodecToStringConverter : IValueConverter
    {
        #region Pvt

        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so "MPEG2" matches but "mpeg2"
        /// does not. The table is only read after it is built.
        /// </summary>
        private static Dictionary<string, string> _codecMap = new Dictionary<string, string>{
            { "MPEG1", "MPEG-1" }, 
            { "MPEG2", "MPEG-2" }, 
            { "MPEG4_P2", "MPEG-4 Part 2" }, 
            { "MPEG4_H261", "H.261"}, 
            { "MPEG4_H263", "H.263"}, 
            { "MPEG4_H264", "H.264/MPEG-4 AVC"}, 
            { "DIVX", "DivX"}, 
            { "XVID", "Xvid"}, 
            { "THEORA", "Theora"}, 
            {"WMV", "Windows Media Video"},
            {"VC1", "VC-1"}, 
            {"AMR", "Adaptive Multi-Rate"}, 
            {"AMR-WB", "Adaptive Multi-Rate Wideband"}, 
            {"AC3", "AC3"}, 
            {"AAC", "Advanced Audio Coding"}, 
            {"MPEG1_L1", "MPEG-1 Audio Layer I"}, 
            {"MPEG1_L2", "MPEG-1 Audio Layer II"}, 
            {"MPEG1_L3", "MPEG-1 Audio Layer III"},
            {"VORBIS", "Vorbis"},
            {"MPEG4_ALS", "MPEG-4 Audio Lossless Coding"},
            {"ALAC", "Apple Lossless"},
            {"WMA_LL", "WMA lossless"},
            {"VP8", "VP8"},
            {"HDA", ""},
            {"HDA_HD", "HD Audio Plus"},
            {"HDA_HD_Lossless", "HD Audio Plus Master Audio"},
            {"MONKEYSAUDIO", "Monkey's Audio"}
        };

        #endregion

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value becomes an empty string, which is not a key, so it falls
            // through and yields an empty string.
            var v = value as string ?? string.Empty;
            string s;
            // On a miss the raw identifier is shown. For example, "MPEG4_H264" yields
            // "H.264/MPEG-4 AVC", while an unlisted "HEVC" comes back as "HEVC".
            if (!_codecMap.TryGetValue(v, out s))
            {
                s = v;
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
