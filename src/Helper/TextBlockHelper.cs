/*
 * Keeps two things about TextBlocks up to date: the IsTextTrimmed flag and, where WholeWordWrap is
 * set, the TextWrapping mode. The static constructor registers class handlers for SizeChanged and
 * Binding.TargetUpdated on every TextBlock, including events already marked handled. Both handlers
 * call EvaluateWordWrapPossible first, because it may change TextWrapping. They then call
 * EvaluateIsTextTrimmed, which measures with FormattedText in a mode chosen by that TextWrapping.
 * The handlers exist only after the class is first used, since the static constructor runs on
 * first access to any of its members.
 */
namespace Ellemex.Recode.Helper
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public static class TextBlockHelper
    {
        static TextBlockHelper()
        {
            EventManager.RegisterClassHandler(typeof(TextBlock), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged), true);
            EventManager.RegisterClassHandler(typeof(TextBlock), Binding.TargetUpdatedEvent, new System.EventHandler<DataTransferEventArgs>(OnTargetUpdated), true);
        }

        /// <summary>
        /// Output flag written by EvaluateIsTextTrimmed; with no metadata it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedProperty =
          DependencyProperty.RegisterAttached(
            "IsTextTrimmed", typeof(bool), typeof(TextBlockHelper));


        /// <summary>
        /// Inherited with a default of true, so one setting on a container covers every TextBlock
        /// below it.
        /// </summary>
        public static readonly DependencyProperty AutomaticToolTipEnabledProperty =
          DependencyProperty.RegisterAttached(
            "AutomaticToolTipEnabled", typeof(bool), typeof(TextBlockHelper),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsTextTrimmed(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            return (bool)obj.GetValue(IsTextTrimmedProperty);
        }

        public static void SetIsTextTrimmed(DependencyObject obj, bool value)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            obj.SetValue(IsTextTrimmedProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        public static bool GetAutomaticToolTipEnabled(DependencyObject element)
        {
          if (element == null)
          {
            throw new System.ArgumentNullException("element");
          }

          return (bool)element.GetValue(AutomaticToolTipEnabledProperty);
        }

        public static void SetAutomaticToolTipEnabled(DependencyObject element, bool value)
        {
          if (element == null)
          {
            throw new System.ArgumentNullException("element");
          }

          element.SetValue(AutomaticToolTipEnabledProperty, value);
        }

        private static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // Only width changes matter here. Passing false keeps the previous trimmed value while
            // the arrange pass is not yet valid.
            if (e.WidthChanged)
            {
                EvaluateWordWrapPossible(textBlock);
                EvaluateIsTextTrimmed(textBlock, /*ignoreArrangeValid*/ false);
            }
        }

        private static void OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // TargetUpdated is raised only for bindings with NotifyOnTargetUpdated set. New text
            // is measured even before layout has run, against the current ActualWidth and
            // ActualHeight.
            if (e.Property.Name.Equals("Text"))
            {
                EvaluateWordWrapPossible(textBlock);
                EvaluateIsTextTrimmed(textBlock, /*ignoreArrangeValid*/ true);
            }
        }

        private static void EvaluateIsTextTrimmed(TextBlock textBlock, bool ignoreArrangeValid)
        {
            // If TextTrimming not set, no trimming of text will occur 
            // So set result to false
            if (textBlock.TextTrimming == TextTrimming.None)
            {
                SetIsTextTrimmed(textBlock, false);
                return;
            }

            SetIsTextTrimmed(textBlock, CalculateIsTextTrimmed(textBlock, ignoreArrangeValid));
        }

        private static bool CalculateIsTextTrimmed(TextBlock textBlock, bool ignoreArrangeValid)
        {
            if (!ignoreArrangeValid && !textBlock.IsArrangeValid)
            {
                return GetIsTextTrimmed(textBlock);
            }

            // unfortunately, we need to use this workaround if FormattedText happens to be to wide
            bool useMultiLineWorkaround = textBlock.TextWrapping == TextWrapping.Wrap;

            Typeface typeFace = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

            // Only Wrap selects the height check; NoWrap and WrapWithOverflow are measured as a
            // single line.
            if (useMultiLineWorkaround)
            {
                // Wraps the text at ActualWidth and compares the resulting height with
                // ActualHeight, so text needing more lines than fit counts as trimmed.
                FormattedText ft =
                    new FormattedText(
                    textBlock.Text,
                    CultureInfo.CurrentCulture,
                    textBlock.FlowDirection,
                    typeFace,
                    textBlock.FontSize,
                    textBlock.Foreground)
                {
                    MaxTextWidth = textBlock.ActualWidth
                };

                double ftHeight = ft.Height;
                if (textBlock.UseLayoutRounding)
                {
                    ftHeight = System.Math.Round(ftHeight);
                }

                return ftHeight - textBlock.ActualHeight > 0.0001;
            }
            else
            {
                FormattedText ft =
                    new FormattedText(
                    textBlock.Text,
                    CultureInfo.CurrentCulture,
                    textBlock.FlowDirection,
                    typeFace,
                    textBlock.FontSize,
                    textBlock.Foreground);

                double ftWidth = ft.Width;

                if (textBlock.UseLayoutRounding)
                {
                    ftWidth = System.Math.Round(ftWidth);
                }

                // Differences of 0.0001 or less are ignored. Example: text 120.4 wide in a
                // TextBlock 120 wide is trimmed without layout rounding (0.4 > 0.0001). With
                // rounding, 120 - 120 = 0 and it is not trimmed.
                return ftWidth - textBlock.ActualWidth > 0.0001;
            }
        }

        public static readonly DependencyProperty WholeWordWrapProperty =
            DependencyProperty.RegisterAttached(
            "WholeWordWrap", typeof(bool), typeof(TextBlockHelper),
            new UIPropertyMetadata(false));


        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        public static bool GetWholeWordWrap(DependencyObject element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            return (bool)element.GetValue(WholeWordWrapProperty);
        }

        public static void SetWholeWordWrap(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            element.SetValue(WholeWordWrapProperty, value);
        }

        /// <summary>
        /// UI languages zh and ko get no whole-word handling; EvaluateWordWrapPossible returns
        /// before touching TextWrapping.
        /// </summary>
        private static bool IsCurrentLanguageValid()
        {
            string languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (languageCode == "zh" || languageCode == "ko")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For ja the first character is the word. Otherwise the text is split into at most two
        /// pieces on space, slash, comma, period, colon or tab, skipping empty pieces, so "Save
        /// as/PDF" gives "Save". Empty text yields an empty string.
        /// </summary>
        private static string GetFirstWord(string text)
        {
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" && text.Length > 0)
            {
                return string.Empty + text[0];
            }

            string[] resultSplit = text.Split(new[] { ' ', '/', ',', '.', ':', '\t' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
            if (resultSplit.Length >= 1)
            {
                return resultSplit[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// When the first word alone is wider than ActualWidth, wrapping is switched off so that
        /// word is not broken across lines; otherwise Wrap is set. This overrides any TextWrapping
        /// set on the TextBlock whenever WholeWordWrap is true. Example: ActualWidth 80 and a first
        /// word measuring 95 gives NoWrap.
        /// </summary>
        private static void EvaluateWordWrapPossible(TextBlock textBlock)
        {
            // Needs a completed arrange because the decision compares against ActualWidth.
            if (!textBlock.IsArrangeValid) return;

            if (!GetWholeWordWrap(textBlock)) return;

            if (!IsCurrentLanguageValid()) return;            

            Typeface typeFace = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            FormattedText ftFirstWord =
                new FormattedText(
                    GetFirstWord(textBlock.Text), 
                    CultureInfo.CurrentCulture,
                    textBlock.FlowDirection,
                    typeFace,
                    textBlock.FontSize,
                    textBlock.Foreground);

            // NoWrap is chosen only when both the Width and the MinWidth of the measured word
            // exceed the TextBlock's width.
            if (ftFirstWord.Width > textBlock.ActualWidth && ftFirstWord.MinWidth > textBlock.ActualWidth)
            {
                textBlock.TextWrapping = TextWrapping.NoWrap;
            }
            else
            {
                textBlock.TextWrapping = TextWrapping.Wrap;
            }
        }
    }
}
