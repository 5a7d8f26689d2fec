/*
 * Shows a job's state as an icon plus an animated indicator. Setting JobState triggers
 * OnJobStateChanged, which picks one of three icons shared by all instances and publishes it
 * through the Image property. The same callback starts or stops the Storyboard1 resource and shows
 * or hides the two rectangles. The control starts out showing the running icon, and IsClockVisible
 * defaults to true and is set true again for running and other states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for JobStateControl.xaml
    /// </summary>
    public partial class JobStateControl : UserControl
    {
        /// <summary>
        /// Loaded once in the static constructor and shared by every instance, so a state change
        /// only swaps a reference instead of loading an image again.
        /// </summary>
        protected static BitmapImage _imageJobDone;
        protected static BitmapImage _imageJobFailed;
        protected static BitmapImage _imageJobRunning;

        /// <summary>
        /// DepededcyProperty for State.
        /// </summary>
        public static readonly DependencyProperty JobStateProperty = DependencyProperty.Register("JobState",
            typeof(CommonContracts.RecodeJobState),
            typeof(JobStateControl),
            new UIPropertyMetadata(new PropertyChangedCallback(OnJobStateChanged)));

        /// <summary>
        /// DepedencyProperty for Image.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image",
            typeof(BitmapImage),
            typeof(JobStateControl));

        /// <summary>
        /// DepedencyProperty for ClockIsVisible.
        /// </summary>
        public static readonly DependencyProperty IsClockVisibleProperty = DependencyProperty.Register("IsClockVisible",
            typeof(bool),
            typeof(JobStateControl),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Static constructor.
        /// </summary>
        static JobStateControl()
        {
            _imageJobDone = new BitmapImage(new Uri("/Resources/Icons/icon_job_done.png", UriKind.Relative));
            _imageJobFailed = new BitmapImage(new Uri("/Resources/Icons/icon_job_failed.png", UriKind.Relative));
            _imageJobRunning = new BitmapImage(new Uri("/Resources/Icons/icon_job_running.png", UriKind.Relative));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public JobStateControl()
        {
            InitializeComponent();
            // The state callback runs only when JobState changes, so a control left at the enum's
            // default value would otherwise have no icon; this gives it the running icon from the
            // start.
            this.Image = _imageJobRunning;
        }

        /// <summary>
        /// State property wrapper.
        /// </summary>
        public CommonContracts.RecodeJobState JobState
        {
            get { return (CommonContracts.RecodeJobState)GetValue(JobStateProperty); }
            set { SetValue(JobStateProperty, value); }
        }

        /// <summary>
        /// Image property wrapper.
        /// </summary>
        public BitmapImage Image
        {
            get { return (BitmapImage)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// ClockIsVisible property wrapper.
        /// </summary>
        public bool IsClockVisible
        {
            get { return (bool)GetValue(IsClockVisibleProperty); }
            set { SetValue(IsClockVisibleProperty, value); }
        }

        /// <summary>
        /// Call-back used when JobState property changes.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnJobStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by the property registration, so it casts the
            // sender to reach the instance; if the cast yields null, nothing is done.
            JobStateControl jobStateReviver = d as JobStateControl;
            // Event consumers rely on the content of "Image" in order to evaluate a job's state.
            if (jobStateReviver != null)
            {
                // e.NewValue is the value just assigned; assigning the same value again does not
                // reach this method, so each branch runs once per transition.
                switch ((CommonContracts.RecodeJobState)e.NewValue)
                {
                    // Finished and failed states stop the animation and hide both rectangles
                    // before swapping the icon, leaving only the static image.
                    case CommonContracts.RecodeJobState.Finished: // icon_job_done
                        ((System.Windows.Media.Animation.Storyboard)jobStateReviver.Resources["Storyboard1"]).Stop();
                        jobStateReviver.rectangle.Visibility = Visibility.Hidden;
                        jobStateReviver.rectangle1.Visibility = Visibility.Hidden;
                        jobStateReviver.Image = _imageJobDone;
                        break;
                    case CommonContracts.RecodeJobState.Failed: // icon_job_failed
                        ((System.Windows.Media.Animation.Storyboard)jobStateReviver.Resources["Storyboard1"]).Stop();
                        jobStateReviver.rectangle.Visibility = Visibility.Hidden;
                        jobStateReviver.rectangle1.Visibility = Visibility.Hidden;
                        jobStateReviver.Image = _imageJobFailed;
                        break;
                    // This is the only branch that begins Storyboard1, and it does so after making
                    // both rectangles visible.
                    case CommonContracts.RecodeJobState.Running: // icon_job_running
                        jobStateReviver.Image = _imageJobRunning;
                        jobStateReviver.rectangle.Visibility = Visibility.Visible;
                        jobStateReviver.rectangle1.Visibility = Visibility.Visible;
                        ((System.Windows.Media.Animation.Storyboard)jobStateReviver.Resources["Storyboard1"]).Begin();

                        // Start running animation.
                        jobStateReviver.IsClockVisible = true;
                        break;
                    // Any other state stops the animation but keeps both rectangles visible with
                    // the running icon, so the control looks like a paused running job.
                    default: // icon_job_running
                        ((System.Windows.Media.Animation.Storyboard)jobStateReviver.Resources["Storyboard1"]).Stop();
                        jobStateReviver.rectangle.Visibility = Visibility.Visible;
                        jobStateReviver.rectangle1.Visibility = Visibility.Visible;
                        jobStateReviver.Image = _imageJobRunning;
                        jobStateReviver.IsClockVisible = true;
                        break;
                }
            }
        }
    }
}
