using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;

namespace Ellemex.Recode.Helper
{
    /// Slider with variable tooltip content and snapping feature.
    public class VariableToolTipSlider : Slider
    {
        public readonly static DependencyProperty SnapValueProperty = DependencyProperty.Register("SnapValue", typeof(double), typeof(VariableToolTipSlider), new UIPropertyMetadata(Double.NaN));

        public readonly static DependencyProperty SnapIntervalProperty = DependencyProperty.Register("SnapInterval", typeof(double), typeof(VariableToolTipSlider), new UIPropertyMetadata(1.0));

        public readonly static DependencyProperty SnapDelayProperty = DependencyProperty.Register("SnapDelay", typeof(int), typeof(VariableToolTipSlider), new UIPropertyMetadata(50));

        /// Auto tooltip object.
        private ToolTip autoToolTip;

        private double moveDuringSnap = 0.0;

        private bool sliderBusy = false;

        private bool isSnapped = false;

        private int snapCount = 0;

        /// Called when the user has started to drag the thumb.
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);

            // We need content update when dragging starts, since content is defined by drag delta.
            this.ProcessAutoToolTipContent();
        }

        /// Called when the Thumb has been dragged.
        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            // if not snapped do not interfere
            if (!this.isSnapped)
            {
                base.OnThumbDragDelta(e);
                this.ProcessAutoToolTipContent();
                return;
            }

            if (e == null)
            {
                throw (new ArgumentNullException("e"));
            }

            // drags got accumulated during snapping
            if (this.Orientation == Orientation.Horizontal)
            {
                this.moveDuringSnap += e.HorizontalChange;
            }
            else
            {
                this.moveDuringSnap -= e.VerticalChange;
            }

            // remove snap-handling when the accumulated drag exceeds 10 units
            if (Math.Abs(this.moveDuringSnap) > 10.0)
            {
                this.isSnapped = false;
            }
        }

        /// Get auto tooltip.
        protected ToolTip AutoToolTip
        {
            get
            {
                if (this.autoToolTip == null)
                {
                    // protected internal variable of base class
                    FieldInfo autoToolTipFieldInfo = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    this.autoToolTip = autoToolTipFieldInfo.GetValue(this) as ToolTip;
                }

                return this.autoToolTip;
            }
        }

        /// Process auto tooltip content. Override this function to update content.
        protected virtual void ProcessAutoToolTipContent()
        {
        }

        /// Get/Set snap-value.
        /// During the setting snap-interval has to be passed otherwise the slider
        /// "snappes" immediately.
        public double SnapValue
        {
            get { return (double)GetValue(SnapValueProperty); }
            set { SetValue(SnapValueProperty, value); }
        }

        /// Get/Set snap-interval.
        /// Must be larger than zero or snapping is removed.
        public double SnapInterval
        {
            get { return (double)GetValue(SnapIntervalProperty); }
            set { SetValue(SnapIntervalProperty, value); }
        }

        /// Get/Set snap-delay.
        public int SnapDelay
        {
            get { return (int)GetValue(SnapDelayProperty); }
            set { SetValue(SnapDelayProperty, value); }
        }

        /// Called when the value has been changed.
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // no processing needed for no snapping
            if (Double.IsNaN(this.SnapValue))
            {
                base.OnValueChanged(oldValue, newValue);
                return;
            }

            // process once and stop when busy
            if (!this.sliderBusy)
            {
                this.sliderBusy = true;

                // check if the value is close to the snap-value
                if (Math.Abs(newValue - this.SnapValue) < this.SnapInterval)
                {
                    // only snap when the value has got closer to the snap-value
                    if ((newValue < this.SnapValue && oldValue < newValue) ||
                        (newValue > this.SnapValue && oldValue > newValue))
                    {
                        this.isSnapped = true;
                        this.moveDuringSnap = 0.0;
                        int snapId = ++this.snapCount;

                        int snapDelay = this.SnapDelay;
                        this.Value = this.SnapValue;
                        base.OnValueChanged(oldValue, this.SnapValue);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o)
                        {
                            Thread.Sleep(snapDelay);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                            {
                                if (snapId == this.snapCount)
                                {
                                    this.isSnapped = false;
                                }
                            }));
                        }));
                    }
                    else
                    {
                        base.OnValueChanged(oldValue, newValue);
                    }
                }
                else
                {
                    base.OnValueChanged(oldValue, newValue);
                }
                this.sliderBusy = false;
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw (new ArgumentNullException("e"));
            }

            // when a thumb is released the value snapping shold be stopped immediately
            if (e.OriginalSource is Thumb)
            {
                e.Handled = this.isSnapped;
                this.isSnapped = false;
            }

        }
    }
}
