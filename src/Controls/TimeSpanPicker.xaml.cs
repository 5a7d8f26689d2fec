/*
 * A WPF picker that edits a TimeSpan as hour, minute, second and millisecond segments. The
 * TimeSpan dependency property and one shared StructToObjectBox mirror each other: property
 * changes are copied into the box, box changes are pushed back through the property, and
 * _skipUpdate stops the echo. Each TimePart segment formats its display text from the box and
 * writes a whole new TimeSpan back to it, either when its text is set or when the increment and
 * decrement buttons apply ++ or --. Typed input is undone when the segment rejects the resulting
 * text, and the buttons act on whichever segment is the parts view's current item.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Ellemex.Recode.Controls
{
    public partial class TimeSpanPicker
    {
        /// <summary>
        /// Every change to this property, from a binding or from the setter, goes through
        /// DateTimeChanged, which copies the value into _timeSpanObject so the segments refresh.
        /// </summary>
        public static DependencyProperty TimeSpanProperty = DependencyProperty.Register("TimeSpan",
            typeof (TimeSpan),
            typeof (TimeSpanPicker),
            new PropertyMetadata(DateTimeChanged));

        /// <summary>
        /// Text box of the segment that last had focus; the buttons focus it again and select its
        /// text after changing a value.
        /// </summary>
        private TextBox _lastFocusedTextBox;
        /// <summary>
        /// Single box shared by the picker and by every segment built in the Loaded handler; its
        /// Value is the working time span that the segments read and write.
        /// </summary>
        private StructToObjectBox<TimeSpan> _timeSpanObject;
        /// <summary>
        /// True only while DateTimeChangedInControl writes the dependency property, so
        /// DateTimeChanged does not copy the same value back into the box.
        /// </summary>
        private bool _skipUpdate;
        /// <summary>
        /// View over the segment list, built on the first Loaded and reused on later ones.
        /// </summary>
        private ICollectionView _parts;

        public TimeSpanPicker()
        {
            InitializeComponent();

            _timeSpanObject = new StructToObjectBox<TimeSpan>();
            // Seeds the box with the property's current value; the segments created on Loaded read
            // their first display text from it.
            _timeSpanObject.Value = TimeSpan;
            _timeSpanObject.PropertyChanged += DateTimeChangedInControl;

            // Loaded can fire more than once; reusing the cached view avoids creating new
            // segments, each of which would subscribe to the box again.
            Loaded += delegate
            {
                if (_parts != null)
                {
                    PartsEditBox.Parts = _parts;
                    return;
                }

                // Segments in display order, with literal separators between them. Example: 1 h 2
                // min 3.045 s shows as 01:02:03.045, because each format string's length sets the
                // zero padding.
                IList dateTimeParts = new ObservableCollection<object>();

                dateTimeParts.Add(new LongHourPart(_timeSpanObject, "HH"));
                dateTimeParts.Add(new StringPart(":"));
                dateTimeParts.Add(new MinutePart(_timeSpanObject, "mm"));
                dateTimeParts.Add(new StringPart(":"));
                dateTimeParts.Add(new SecondPart(_timeSpanObject, "ss"));
                dateTimeParts.Add(new StringPart("."));
                dateTimeParts.Add(new MilliSecondPart(_timeSpanObject, "fff"));

                // The default view tracks a current item, which Increment_Click and
                // Decrement_Click use to find the segment to change.
                _parts = CollectionViewSource.GetDefaultView(dateTimeParts);
                PartsEditBox.Parts = _parts;
            };
        }

        public TimeSpan TimeSpan
        {
            get { return (TimeSpan) GetValue(TimeSpanProperty); }
            set { SetValue(TimeSpanProperty, value); }
        }

        /// <summary>
        /// Runs whenever a segment changes the box. The new value is written to the dependency
        /// property with _skipUpdate set, so DateTimeChanged does not send it back.
        /// </summary>
        void DateTimeChangedInControl(object sender, PropertyChangedEventArgs e)
        {
            if (TimeSpan != _timeSpanObject.Value)
            {
                _skipUpdate = true;
                TimeSpan = _timeSpanObject.Value;
                _skipUpdate = false;

                //Check the boundaries to rollback the value
                if (TimeSpan != _timeSpanObject.Value)
                {
                    // The box is reset to whatever the property now holds; this raises the event
                    // again, but the two values then match and nothing more happens.
                    _timeSpanObject.Value = TimeSpan;
                }
            }
        }

        /// <summary>
        /// Copies the new property value into the box, whose PropertyChanged makes every segment
        /// reformat its text; skipped while the picker itself is the writer.
        /// </summary>
        static void DateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanPicker picker = d as TimeSpanPicker;

            if (picker != null && !picker._skipUpdate)
            {
                picker._timeSpanObject.Value = picker.TimeSpan;
            }
        }

        void Increment_Click(object sender, RoutedEventArgs e)
        {
            // When the current item is not a TimePart, such as a separator, no value changes.
            TimePart currentPart = PartsEditBox.Parts.CurrentItem as TimePart;

            if (currentPart != null)
            {
                // The operator writes the new time span into the shared box and returns the same
                // instance.
                ++currentPart;
            }

            //restore focus back to the previously focused editBox so that we can continue
            if (_lastFocusedTextBox != null)
            {
                _lastFocusedTextBox.Focus();
                _lastFocusedTextBox.SelectAll();
            }

        }

        void Decrement_Click(object sender, RoutedEventArgs e)
        {
            TimePart currentPart = PartsEditBox.Parts.CurrentItem as TimePart;

            if (currentPart != null)
            {
                --currentPart;
            }

            //restore focus back to the previously focused editBox so that we can continue
            if (_lastFocusedTextBox != null)
            {
                _lastFocusedTextBox.Focus();
                _lastFocusedTextBox.SelectAll();
            }
        }

        void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox) sender;
            // Pins MinWidth to the first laid-out width, so later, shorter text cannot make the
            // box narrower.
            textBox.MinWidth = textBox.ActualWidth;

            // Before the user focuses anything, the seconds box becomes the buttons' initial
            // target and the remembered focus box.
            SecondPart lastPart = textBox.DataContext as SecondPart;
            if (lastPart != null)
            {
                _lastFocusedTextBox = textBox;
                PartsEditBox.Parts.MoveCurrentTo(textBox.DataContext);
            }
        }

        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _lastFocusedTextBox = sender as TextBox;
            if (_lastFocusedTextBox != null)
            {
                // A click (left button down) leaves no selection; any other way of gaining focus,
                // such as tabbing in, selects the whole value so that typing replaces it.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    _lastFocusedTextBox.Select(0, 0);
                }
                else
                {
                    _lastFocusedTextBox.SelectAll();
                }
            }

            //Find its containing ListBoxItem and set it IsSelected to true
            DependencyObject parent = VisualTreeHelper.GetParent(sender as FrameworkElement);

            // Stops at the nearest ListBoxItem and does nothing if there is none.
            while (parent != null)
            {
                ListBoxItem selectedItem = parent as ListBoxItem;
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                    break;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The cast throws unless the box's DataContext is a TimePart, so this handler fits
            // segment boxes only.
            TimePart part = (TimePart) textBox.DataContext;

            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);

            // Only the first TextChange in the event is examined.
            int offset = change[0].Offset;

            // Only insertions are checked, so deletions, including clearing the box, are always
            // kept. Example: the seconds box holds "59" and "3" is typed at the end; "593" is
            // longer than two characters, so the "3" is removed and the caret is put back at
            // offset 2.
            if (change[0].AddedLength > 0 && !part.IsDisplayValueValid(textBox.Text))
            {
                textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                textBox.Select(offset, 0);
            }
        }



        public void SelectAllTextForFocused()
        {
            // Acts only while the remembered box still has keyboard focus.
            if (_lastFocusedTextBox != null && _lastFocusedTextBox.IsFocused)
            {
                _lastFocusedTextBox.SelectAll();
            }
        }

        

    }

    /// <summary>
    /// One numeric segment of the time span. The shared box holds the value, OnDataValueChanged
    /// derives the display string from it, and OnDisplayValueChanged turns parsed text or a ±1 step
    /// into a whole new TimeSpan.
    /// </summary>
    public abstract class TimePart : Part<StructToObjectBox<TimeSpan>>
    {
        /// <summary>
        /// Inclusive range that ParseInteger clamps parsed input into.
        /// </summary>
        private int minValue;
        private int maxValue;
        /// <summary>
        /// Only its length is used, as the number of zero-padded digits that FormatInteger writes.
        /// </summary>
        private string formatter;

        protected abstract void OnDataValueChanged();
        protected abstract int? TryParseDisplayValue(string value, bool isEntirely);
        /// <summary>
        /// Returns the complete new time span: with isAbsolute the value replaces this segment's
        /// field, otherwise it is added as a step.
        /// </summary>
        protected abstract TimeSpan OnDisplayValueChanged(int value, bool isAbsolute);

        protected TimePart(StructToObjectBox<TimeSpan> value, int minValue, int maxValue, string formatter)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.minValue = minValue;
            this.maxValue = maxValue;
            this.formatter = formatter;

            // Assigning through the DataValue setter subscribes to the box and fills the display
            // text at once.
            DataValue = value;
        }

        protected TimeSpan TimeSpan
        {
            get { return InternalDataValue.Value; }
            set { InternalDataValue.Value = value; }
        }

        /// <summary>
        /// Negative results are clamped to zero, with no upper limit applied here. Example: at
        /// 00:00:00.000, minus one second gives −1 s, which is stored as zero.
        /// </summary>
        void CheckBoundaries(TimeSpan timeSpan)
        {
            if (timeSpan < TimeSpan.Zero)
            {
                TimeSpan = TimeSpan.Zero;
            }
            else
            {
                TimeSpan = timeSpan;
            }
        }

        #region increor/decrment overrides

        public static TimePart operator ++(TimePart dateTimePart)
        {
            if (dateTimePart == null)
            {
                throw new ArgumentNullException("dateTimePart");
            }

            // An ArgumentOutOfRangeException from the segment's calculation is only logged, and
            // the box keeps its old value.
            try
            {
                //Make sure it's in the valid boundaries
                dateTimePart.CheckBoundaries(dateTimePart.OnDisplayValueChanged(1, false));
            }
            catch (ArgumentOutOfRangeException oore)
            {
                Trace.TraceWarning(oore.Message);
            }

            return dateTimePart;
        }


        public static TimePart operator --(TimePart dateTimePart)
        {
            if (dateTimePart == null)
            {
                throw new ArgumentNullException("dateTimePart");
            }

            try
            {
                //Make sure it's in the valid boundaries
                dateTimePart.CheckBoundaries(dateTimePart.OnDisplayValueChanged(-1, false));
            }
            catch (ArgumentOutOfRangeException oore)
            {
                Trace.TraceWarning(oore.Message);
            }

            return dateTimePart;
        }

        public bool IsDisplayValueValid(string value)
        {
            // Text that passes the length and space check and parses as an integer is valid.
            // Out-of-range numbers also count, because ParseInteger clamps them instead of
            // rejecting them.
            return TryParseDisplayValue(value, false).HasValue;
        }
        #endregion

        #region internal event handler

        void DataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the box's Value refresh the display text; the name is compared
            // ignoring case.
            if (e.PropertyName.Equals("Value", StringComparison.OrdinalIgnoreCase))
            {
                OnDataValueChanged();
            }
        }
        #endregion

        #region IEditPart<StructToObjectBox<TimeSpan>> Members
        public override StructToObjectBox<TimeSpan> DataValue
        {
            get { return InternalDataValue; }
            set
            {
                // Unsubscribes from the previous box, so a replaced box no longer drives this
                // segment.
                if (InternalDataValue != null)
                {
                    InternalDataValue.PropertyChanged -= DataValue_PropertyChanged;
                }

                InternalDataValue = value;

                //sync property
                InternalDataValue.PropertyChanged += DataValue_PropertyChanged;
                OnDataValueChanged();
            }
        }

        public override string DisplayValue
        {
            get
            {
                return InternalDisplayValue;
            }
            set
            {
                // Text that fails validation is ignored, and the box and display stay unchanged.
                // Example: in MinutePart, "75" clamps to 59, and the difference between 59 and the
                // current minutes is added to the time span.
                int? displayValue = TryParseDisplayValue(value, true);

                if (displayValue.HasValue)
                {
                    try
                    {
                        TimeSpan = OnDisplayValueChanged(displayValue.Value, true);
                    }
                    catch (ArgumentOutOfRangeException oore)
                    {
                        Trace.TraceWarning(oore.Message);
                    }
                }
            }
        }
        #endregion

        protected string FormatInteger(int value)
        {
            // Pads to the formatter's length, so with "fff" the value 7 becomes "007"; wider
            // values are not truncated.
            return value.ToString(new string('0', formatter.Length), System.Globalization.CultureInfo.CurrentCulture);
        }

        protected int? ParseInteger(string value)
        {
            int parsedValue;

            if (int.TryParse(value, out parsedValue))
            {
                // Out-of-range numbers are clamped, not rejected: with the range 0–59, "-5" gives
                // 0 and "99" gives 59.
                if (parsedValue < minValue)
                {
                    return minValue;
                }

                if (parsedValue > maxValue)
                {
                    return maxValue;
                }

                return parsedValue;
            }

            return null;
        }

        protected static bool ValidateDisplayValue(string value, int maximizeLength)
        {
            // Rejects null or empty text, any space and text longer than maximizeLength; signs and
            // leading zeros pass here and are left to ParseInteger.
            return !String.IsNullOrEmpty(value) && (value.IndexOf(' ') < 0) && !(value.Length > maximizeLength);
        }
    }

    public sealed class LongHourPart : TimePart
    {
        public LongHourPart(StructToObjectBox<TimeSpan> initialDateTime, string formatter)
            : base(initialDateTime, 0, 99, formatter)
        {
        }

        protected override void OnDataValueChanged()
        {
            // Uses truncated TotalHours, so whole days add to the hour count: 1 day 3 hours shows
            // as 27.
            InternalDisplayValue = FormatInteger((int)TimeSpan.TotalHours);
        }

        protected override int? TryParseDisplayValue(string value, bool isEntirely)
        {
            return ValidateDisplayValue(value, 2) ? ParseInteger(value) : null;
        }

        protected override TimeSpan OnDisplayValueChanged(int value, bool isAbsolute)
        {
            // In absolute mode, the difference from the current whole hours is added. Example: at
            // 05:30:00 with input 8, 8 − 5 = 3 hours are added, giving 08:30:00.
            return TimeSpan.Add(TimeSpan.FromHours(isAbsolute ? value - (int)TimeSpan.TotalHours : value));
        }
    }

    public sealed class MinutePart : TimePart
    {
        public MinutePart(StructToObjectBox<TimeSpan> initialDateTime, string formatter)
            : base(initialDateTime, 0, 59, formatter)
        {
        }

        protected override void OnDataValueChanged()
        {
            InternalDisplayValue = FormatInteger(TimeSpan.Minutes);
        }

        protected override int? TryParseDisplayValue(string value, bool isEntirely)
        {
            return ValidateDisplayValue(value, 2) ? ParseInteger(value) : null;
        }

        protected override TimeSpan OnDisplayValueChanged(int value, bool isAbsolute)
        {
            // Works on the Minutes component, so stepping past 59 carries into the hours: 00:59:00
            // plus one minute gives 01:00:00.
            return TimeSpan.Add(TimeSpan.FromMinutes(isAbsolute ? value - TimeSpan.Minutes : value));
        }
    }

    public sealed class SecondPart : TimePart
    {
        public SecondPart(StructToObjectBox<TimeSpan> initialDateTime, string formatter)
            : base(initialDateTime, 0, 59, formatter)
        {
        }

        protected override void OnDataValueChanged()
        {
            InternalDisplayValue = FormatInteger(TimeSpan.Seconds);
        }

        protected override int? TryParseDisplayValue(string value, bool isEntirely)
        {
            return ValidateDisplayValue(value, 2) ? ParseInteger(value) : null;
        }

        protected override TimeSpan OnDisplayValueChanged(int value, bool isAbsolute)
        {
            // Works on the Seconds component, so 00:00:59 minus −1 or plus 1 carries across the
            // minute boundary the same way.
            return TimeSpan.Add(TimeSpan.FromSeconds(isAbsolute ? value - TimeSpan.Seconds : value));
        }
    }

    public sealed class MilliSecondPart : TimePart
    {
        public MilliSecondPart(StructToObjectBox<TimeSpan> initialDateTime, string formatter)
            : base(initialDateTime, 0, 999, formatter)
        {
        }

        protected override void OnDataValueChanged()
        {
            InternalDisplayValue = FormatInteger(TimeSpan.Milliseconds);
        }

        protected override int? TryParseDisplayValue(string value, bool isEntirely)
        {
            return ValidateDisplayValue(value, 3) ? ParseInteger(value) : null;
        }

        protected override TimeSpan OnDisplayValueChanged(int value, bool isAbsolute)
        {
            // Example: at 00:00:01.250 with input 7, 7 − 250 = −243 ms is added, giving
            // 00:00:01.007.
            return TimeSpan.Add(TimeSpan.FromMilliseconds(isAbsolute ? value - TimeSpan.Milliseconds : value));
        }
    }

    /// <summary>
    /// Wraps a value type in a shared reference object, so the picker and several segments can
    /// observe one mutable value.
    /// </summary>
    public class StructToObjectBox<T> : INotifyPropertyChanged where T : struct
    {
        private T backValue;


        public T Value
        {
            get { return backValue; }
            set
            {
                // Setting an equal value raises no event, which ends the round trip between the
                // picker's property and the box.
                if (!value.Equals(backValue))
                {
                    backValue = value;
                    // Copying the delegate to a local keeps the null check and the call on the
                    // same handler list.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("Value"));
                    }
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
