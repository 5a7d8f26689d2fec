/*
 * Keeps a shortened copy of a file path that fits the label's current width. A change of Text and
 * a change of render size both call UpdateText. UpdateText measures the full text in the label's
 * own font and, when the text is too wide, asks PathCompactPathEx for a shorter path. It writes
 * the result to CompactedText and whether shortening happened to IsCompacted. Text is the input,
 * and CompactedText and IsCompacted are the outputs derived from it.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.Controls {
    /// <summary>
    /// Label that shorten its content based ellipsis <see cref="PathEllipsisLabel"/> and trimming the labels text if necessary.
    /// </summary>
    public class PathEllipsisLabel : Label {
        #region Static Fields

        // Dependency property for label's text.
        public static readonly DependencyProperty TextProperty;

        // Dependency property that holds the compacted text
        public static readonly DependencyProperty CompactedTextProperty;

        // Dependency property that hold the state that indicates if the path was compacted.
        public static readonly DependencyProperty IsCompactedProperty;

        #endregion Static Fields

        #region Constructors and Destructors

        static PathEllipsisLabel() {
            PathEllipsisLabel.TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PathEllipsisLabel), new UIPropertyMetadata(string.Empty, HandleTextPropertyChanged));
            PathEllipsisLabel.CompactedTextProperty = DependencyProperty.Register("CompactedText", typeof(string), typeof(PathEllipsisLabel), new UIPropertyMetadata(string.Empty));
            PathEllipsisLabel.IsCompactedProperty = DependencyProperty.Register("IsCompacted", typeof(bool), typeof(PathEllipsisLabel), new UIPropertyMetadata(false));
            // Points the default style key at this type, so its look comes from a style keyed by
            // PathEllipsisLabel rather than from the Label style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathEllipsisLabel), new FrameworkPropertyMetadata(typeof(PathEllipsisLabel)));
        }

        #endregion Constructors and Destructors

        #region Properties

        public string Text {
            get { return (string)GetValue(PathEllipsisLabel.TextProperty); }
            set { SetValue(PathEllipsisLabel.TextProperty, value); }
        }

        public string CompactedText {
            get { return (string)GetValue(PathEllipsisLabel.CompactedTextProperty); }
            set { SetValue(PathEllipsisLabel.CompactedTextProperty, value); }
        }

        public bool IsCompacted {
            get { return (bool)GetValue(PathEllipsisLabel.IsCompactedProperty); }
            set { SetValue(PathEllipsisLabel.IsCompactedProperty, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when size changed.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            // A width change alters how many characters fit, so the current Text is compacted
            // again on every resize; this also covers the first layout, when ActualWidth becomes
            // non-zero.
            UpdateText(this.Text);
        }

        /// <summary>
        /// Called when the value of the <see cref="PathEllipsisLabel.TextProperty"/> property is changed.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void HandleTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var sender = d as PathEllipsisLabel;
            if (sender != null) {
                sender.UpdateText((string)e.NewValue);
            }
        }

        public void UpdateText(string newText) {
            // Before layout ActualWidth is 0, so nothing is computed until OnRenderSizeChanged
            // runs; null or empty text clears CompactedText and resets IsCompacted.
            if (string.IsNullOrEmpty(newText)) {
                CompactedText = string.Empty;
                IsCompacted = false;
                return;
            }
            if (this.ActualWidth <= 0) {
                return;
            }
            var typeFace = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var fText = new FormattedText(newText, CultureInfo.CurrentCulture, this.FlowDirection, typeFace, this.FontSize, this.Foreground);

            if (fText.Width > this.ActualWidth) {
                var sb = new StringBuilder(this.Text.Length);
                // Estimates how many characters fit from the average character width: 80
                // characters measuring 400 pixels in a 300-pixel label give floor(80 * 300 / 400)
                // = 60. Characters of uneven width can make the compacted result slightly wider or
                // narrower than the label.
                var maxCharCount = (int)Math.Floor(newText.Length * this.ActualWidth / fText.Width);

                // Win32 shlwapi.dll PathCompactPathEx is used.
                NativeMethods.PathCompactPathEx(sb, newText, maxCharCount, 0);
                newText = sb.ToString();

                IsCompacted = true;
            } else {
                IsCompacted = false;
            }

            // Holds either the compacted path or, when the text fits, the unchanged input.
            CompactedText = newText;
        }
        #endregion Methods
    }
}
