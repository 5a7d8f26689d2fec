/*
 * Shows one time value of a running job as the text of a button and switches to the other value on
 * each click. Changes to ElapsedTime, RemainingTime or JobInfoDisplayType all call
 * UpdateDisplayText. That method passes the chosen value through a JobRemainingTimeConverter and
 * writes the result to DisplayText, which the XAML's TextBlock binds to through the element name
 * root. A click calls ToggleDisplayText, which moves JobInfoDisplayType to the other value.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Recode.Helper;

#endregion Using directives

namespace Ellemex.Recode.Controls {
    /// <summary>
    /// Display type of the information in the control.
    /// </summary>
    public enum JobInfoDisplayType {
        /// <summary>
        /// Determines that time displayed shows the whole remaining time.
        /// </summary>
        First,

        /// <summary>
        /// Determines that time displayed shows the elapsed time.
        /// </summary>
        ElapsedTime
    }

    /// <summary>
    /// Interaction logic for JobRunningInfoControl.xaml.
    /// </summary>
    public partial class JobRunningInfoControl : UserControl {
        #region Constants

        /// <summary>
        /// The dependency property to set a value that indicates the encoding speed.
        /// </summary>
        public static readonly DependencyProperty EncodingSpeedProperty = DependencyProperty.Register(
            "EncodingSpeed", typeof(double), typeof(JobRunningInfoControl), new UIPropertyMetadata(0.0));

        /// <summary>
        /// The dependency property to set a value that indicates current elapsedtime.
        /// </summary>
        public static readonly DependencyProperty ElapsedTimeProperty = DependencyProperty.Register(
            "ElapsedTime", typeof(double), typeof(JobRunningInfoControl), new UIPropertyMetadata((d, e) => ((JobRunningInfoControl)d).UpdateDisplayText()));

        /// <summary>
        /// The dependency property to set remaining time.
        /// </summary>
        public static readonly DependencyProperty RemainingTimeProperty = DependencyProperty.Register(
            "RemainingTime", typeof(double), typeof(JobRunningInfoControl), new UIPropertyMetadata((d, e) => ((JobRunningInfoControl)d).UpdateDisplayText()));

        /// <summary>
        /// The dependency property to set RemainingTimeDisplayType.
        /// </summary>
        public static readonly DependencyProperty JobInfoDisplayTypeProperty = DependencyProperty.Register(
            "JobInfoDisplayType", typeof(JobInfoDisplayType), typeof(JobRunningInfoControl), new UIPropertyMetadata(JobInfoDisplayType.First, (d, e) => ((JobRunningInfoControl)d).UpdateDisplayText()));

        /// <summary>
        /// Dependency property of text displayed.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty =
            DependencyProperty.Register("DisplayText", typeof(string), typeof(JobRunningInfoControl));

        #endregion Constants

        #region Fields

        /// <summary>
        /// One converter instance is created per control and reused by every UpdateDisplayText
        /// call, so remaining and elapsed time are formatted the same way.
        /// </summary>
        private JobRemainingTimeConverter _jobTimeConverter = new JobRemainingTimeConverter();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobRunningInfoControl"/> class.
        /// </summary>
        public JobRunningInfoControl() {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the encoding speed.
        /// </summary>
        public double EncodingSpeed {
            // Defaults to 0.0 and, unlike the time properties, has no change callback, so setting
            // it never changes DisplayText.
            get { return (double)GetValue(EncodingSpeedProperty); }
            set { SetValue(EncodingSpeedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the elapsed time.
        /// </summary>
        public double ElapsedTime {
            // Each change here reruns UpdateDisplayText through the registered callback; while
            // remaining time is shown, the text is simply recomputed from RemainingTime.
            get { return (double)GetValue(ElapsedTimeProperty); }
            set { SetValue(ElapsedTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the remaining time.
        /// </summary>
        public double RemainingTime {
            // Any change here also reruns UpdateDisplayText, but the new value appears only while
            // JobInfoDisplayType is First.
            get { return (double)GetValue(RemainingTimeProperty); }
            set { SetValue(RemainingTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets display type of the operation.
        /// </summary>
        public JobInfoDisplayType JobInfoDisplayType {
            get { return (JobInfoDisplayType)GetValue(JobInfoDisplayTypeProperty); }
            set { SetValue(JobInfoDisplayTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets text to display.
        /// </summary>
        public string DisplayText {
            // Has no change callback; UpdateDisplayText overwrites whatever was set here on the
            // next time or mode change.
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }
        #endregion Properties
        #region Methods

        /// <summary>
        /// Call to update displayed text.
        /// </summary>
        private void UpdateDisplayText() {
            // The mode picks which double goes to the converter: First shows RemainingTime and
            // ElapsedTime shows ElapsedTime; any other enum value leaves DisplayText unchanged.
            switch (JobInfoDisplayType) {
                case JobInfoDisplayType.First:
                    // The converter gets no parameter and the current culture, and its object
                    // result is cast to string.
                    this.DisplayText = (string)_jobTimeConverter.Convert(
                        this.RemainingTime,
                        typeof(string),
                        null,
                        System.Globalization.CultureInfo.CurrentCulture);
                    break;

                case JobInfoDisplayType.ElapsedTime:
                    this.DisplayText = (string)_jobTimeConverter.Convert(
                        this.ElapsedTime,
                        typeof(string),
                        null,
                        System.Globalization.CultureInfo.CurrentCulture);
                    break;
            }
        }

        /// <summary>
        /// Toggle display text.
        /// </summary>
        private void ToggleDisplayText() {
            // Steps the enum by its integer value and wraps at 2: First (0) becomes ElapsedTime
            // (1), and ElapsedTime (1) becomes 0, which is First.
            var displayType = (int)JobInfoDisplayType + 1;
            if (displayType >= 2) {
                displayType = 0;
            }
            // The value always changes here, so the property callback refreshes DisplayText, and
            // the call below refreshes it again from the same values.
            this.JobInfoDisplayType = (JobInfoDisplayType)displayType;
            UpdateDisplayText();
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Each click on the button that wraps the text switches between remaining and elapsed
            // time.
            ToggleDisplayText();
        }
        #endregion Event handlers
    }
}
