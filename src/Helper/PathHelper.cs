using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using NativeMethods = Ellemex.Recode.Utilities.NativeMethods;

namespace Ellemex.Recode.Helper
{
    class PathHelper
    {
        /// <summary>
        /// Compacts a path according to the width of the control and mimics the shell behavior of
        /// showing a truncated path by squeezing characters from the middle and replace it with an ellipsis (...).
        /// The returned path stays in the same root line until there is only enough space left for "..."
        /// </summary>
        /// <param name="control">the control to check for width</param>
        /// <param name="typeFace">the control typeface</param>
        /// <param name="path">the path of the file</param>
        /// <param name="flowDirection">the control's flow direction</param>
        /// <param name="fontSize">the control's font size</param>
        /// <returns>the compacted path</returns>
        public static string GetCompactedPath(Control control, Typeface typeFace, string path, FlowDirection flowDirection, double fontSize)
        {
            // if path is null or control width is not set yet just return empty
            if (string.IsNullOrEmpty(path) || control.ActualWidth <= 0)
            {
                return string.Empty;
            }

            FormattedText text = new FormattedText(path, CultureInfo.CurrentCulture, flowDirection,
                                                           typeFace, fontSize, control.Foreground);

            // if the complete path fits in already just display everything
            if (text.Width > control.ActualWidth)
            {
                StringBuilder builder = new StringBuilder(path);

                NativeMethods.PathCompactPathEx(builder, path, (int)Math.Floor(path.Length * control.ActualWidth / text.Width), 0);

                path = builder.ToString();
            }

            return path;
        }

    }
}
