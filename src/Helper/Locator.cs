/*
 * Holds one shared set of the application's main views and view models, each created on first
 * request, and maps a main view mode string or a job type to the matching object. A caller usually
 * passes the same mode string to GetView and GetViewModel. Home and job-list views are built once
 * and reused, while each playback mode gets a fresh PlaybackView bound to a shared playback view
 * model. The options object is static, so every Locator shares it, and RefreshJobListViewModels
 * touches only job list view models that already exist.
 */
using Ellemex.Framework.Wpf;
using Ellemex.Recode.Commands;
using Ellemex.Recode.Controls;
using Ellemex.Recode.DialogViewModels;
using Ellemex.Recode.Enums;
using Ellemex.Recode.Events;
using Ellemex.Recode.Helper.Logs;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Utilities.Managers;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Views;
using Ellemex.Recode.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    public sealed class Locator
    {
        /// <summary>
        /// Reads a static flag computed once from the OS version: a major version of 6 or higher
        /// gives true, so 6.1 gives true and 5.1 gives false.
        /// </summary>
        public bool IsOSVistaOrHigher { get => _isOSVistaOrHigher; }

        public Helper.Logs.RecodeSimpleLogger SimpleLogger { get; private set; }
        public bool IsAutomatedRun { get; set; } = false;

        /// <summary>
        /// This field is public, static and writable, so every Locator and any code reading
        /// Locator.Options directly see the same object; the RecodeOptions property only returns
        /// this field.
        /// </summary>
        public static RecodeOptions Options = new RecodeOptions();
        public RecodeOptions RecodeOptions => Options;

        /// <summary>
        /// Each Lazy field here uses the default Lazy constructor, so its object is built through
        /// its parameterless constructor on the first read of Value and kept for the life of this
        /// Locator.
        /// </summary>
        Lazy<HomeView> _homeView = new Lazy<HomeView>();

        // Job List Views
        Lazy<RipDvdJobListView> _ripDvdJobListView = new Lazy<RipDvdJobListView>();
        Lazy<TranscodeVideoJobListView> _transcodeVideoJobListView = new Lazy<TranscodeVideoJobListView>();
        Lazy<TranscodeAudioJobListView> _transcodeAudioJobListView = new Lazy<TranscodeAudioJobListView>();
        Lazy<RipBDJobListView> _ripBDJobListView = new Lazy<RipBDJobListView>();

        Lazy<MasterVM> _masterVM = new Lazy<MasterVM>();

        // Job List View Models
        Lazy<HomeVM> _homeVM = new Lazy<HomeVM>();

        Lazy<RipDvdJobListVM> _ripDvdJobListVM = new Lazy<RipDvdJobListVM>();
        Lazy<TranscodeVideoJobListVM> _transcodeVideoJobListVM = new Lazy<TranscodeVideoJobListVM>();
        Lazy<TranscodeAudioJobListVM> _transcodeAudioJobListVM = new Lazy<TranscodeAudioJobListVM>();
        Lazy<RipBDJobListVM> _ripBDJobListVM = new Lazy<RipBDJobListVM>();

        Lazy<DVDPlaybackVM> _dvdPlaybackVM = new Lazy<DVDPlaybackVM>();
        Lazy<BDPlaybackVM> _bdPlaybackVM = new Lazy<BDPlaybackVM>();
        Lazy<VideoPlaybackVM> _videoPlaybackVM = new Lazy<VideoPlaybackVM>();

        #region Singleton

        /// <summary>
        /// Backs Instance, so the shared Locator is built on the first read of Instance; because
        /// the constructor stays public, other code can still build separate Locators with their
        /// own views and view models.
        /// </summary>
        private static readonly Lazy<Locator> LazyInstance = new Lazy<Locator>();
        private static bool _isOSVistaOrHigher = (Environment.OSVersion.Version.Major >= 6);

        /// <summary>
        /// Creates only the logger; the lazy views and view models are not built here.
        /// </summary>
        public Locator()
        {
            SimpleLogger = new RecodeSimpleLogger();
        }

        public static Locator Instance => LazyInstance.Value;
        #endregion

        /// <summary>
        /// Compares Mode by exact, case-sensitive string equality against eight mode names and
        /// returns null for any other value, including null. Home and the four job list modes
        /// return a cached view. Each playback mode builds a new PlaybackView on every call, with
        /// the one shared playback view model as its DataContext, so two calls with
        /// MainViewMode.DiscPlayback give two views bound to the same DVDPlaybackVM.
        /// </summary>
        public System.Windows.FrameworkElement GetView(String Mode)
        {
            if (Mode == "MainViewMode.Home")
            {
                return _homeView.Value;
            }

            if (Mode == "MainViewMode.DiscPlayback")
            {
                return new PlaybackView { DataContext = DVDPlaybackVM };
            }

            if (Mode == "MainViewMode.BDPlayback")
            {
                return new PlaybackView { DataContext = BDPlaybackVM };
            }

            if (Mode == "MainViewMode.VideoPlayback")
            {
                return new PlaybackView { DataContext = VideoPlaybackVM };
            }


            if (Mode == "MainViewMode.DiscRippingJobs")
            {
                return _ripDvdJobListView.Value;
            }

            if (Mode == "MainViewMode.VideoTranscodingJobs")
            {
                return _transcodeVideoJobListView.Value;
            }

            if (Mode == "MainViewMode.AudioTranscodingJobs")
            {
                return _transcodeAudioJobListView.Value;
            }

            if (Mode == "MainViewMode.BDDiscRippingJobs")
            {
                return _ripBDJobListView.Value;
            }

            return null;
        }

        /// <summary>
        /// Recognizes the same eight mode names as GetView and returns the view model that
        /// GetView's result is bound to; an unknown mode gives null. Reading a property here
        /// creates the view model if it did not exist yet.
        /// </summary>
        public MainVMBase GetViewModel(String Mode)
        {
            if (Mode == "MainViewMode.Home")
            {
                return HomeVM;
            }

            if (Mode == "MainViewMode.DiscPlayback")
            {
                return DVDPlaybackVM;
            }

            if (Mode == "MainViewMode.BDPlayback")
            {
                return BDPlaybackVM;
            }

            if (Mode == "MainViewMode.DiscRippingJobs")
            {
                return RipDvdJobListVM;
            }

            if (Mode == "MainViewMode.VideoTranscodingJobs")
            {
                return TranscodeVideoJobListVM;
            }


            if (Mode == "MainViewMode.AudioTranscodingJobs")
            {
                return TranscodeAudioJobListVM;
            }

            if (Mode == "MainViewMode.VideoPlayback")
            {
                return VideoPlaybackVM;
            }

            if (Mode == "MainViewMode.BDDiscRippingJobs")
            {
                return RipBDJobListVM;
            }

            return null;
        }

        public MasterVM MasterVM
        {
            get
            {
                return _masterVM.Value;
            }
        }

        /// <summary>
        /// Checks IsValueCreated first, so a refresh never builds a job list view model that
        /// nothing has asked for; one created later starts from its own constructor instead.
        /// </summary>
        public void RefreshJobListViewModels()
        {
            if (_ripDvdJobListVM.IsValueCreated)
            {
                _ripDvdJobListVM.Value.RefreshJobViewModel();
            }

            if (_transcodeVideoJobListVM.IsValueCreated)
            {
                _transcodeVideoJobListVM.Value.RefreshJobViewModel();
            }

            if (_transcodeAudioJobListVM.IsValueCreated)
            {
                _transcodeAudioJobListVM.Value.RefreshJobViewModel();
            }

            if (_ripBDJobListVM.IsValueCreated)
            {
                _ripBDJobListVM.Value.RefreshJobViewModel();
            }
        }

        public HomeVM HomeVM
        {
            get
            {
                return _homeVM.Value;
            }
        }

        public RipDvdJobListVM RipDvdJobListVM
        {
            get
            {
                return _ripDvdJobListVM.Value;
            }
        }

        public TranscodeVideoJobListVM TranscodeVideoJobListVM
        {
            get
            {
                return _transcodeVideoJobListVM.Value;
            }
        }

        public TranscodeAudioJobListVM TranscodeAudioJobListVM
        {
            get
            {
                return _transcodeAudioJobListVM.Value;
            }
        }

        public RipBDJobListVM RipBDJobListVM
        {
            get
            {
                return _ripBDJobListVM.Value;
            }
        }


        public DVDPlaybackVM DVDPlaybackVM
        {
            get
            {
                return _dvdPlaybackVM.Value;
            }
        }

        public BDPlaybackVM BDPlaybackVM
        {
            get
            {
                return _bdPlaybackVM.Value;
            }
        }

        public VideoPlaybackVM VideoPlaybackVM
        {
            get
            {
                return _videoPlaybackVM.Value;
            }
        }

        /// <summary>
        /// Reads the view models from Instance, not from this object, so even on a separate Locator
        /// it returns the shared instance's lists. Any job type other than the four listed returns
        /// null.
        /// </summary>
        public JobListVMBase GetJobListViewModel(RecodeJobType jobType)
        {
            switch(jobType)
            {
                case RecodeJobType.BDDiscRippingJob:
                    return Instance.RipBDJobListVM;

                case RecodeJobType.DiscRippingJob:
                    return Instance.RipDvdJobListVM;

                case RecodeJobType.VideoFileTranscodingJob:
                    return Instance.TranscodeVideoJobListVM;

                case RecodeJobType.AudioFileTranscodingJob:
                    return Instance.TranscodeAudioJobListVM;
            }

            return null;
        }
    }
}
