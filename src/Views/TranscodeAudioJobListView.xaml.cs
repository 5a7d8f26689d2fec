/*
 * Code-behind for the audio transcoding job list that reacts to import requests from other
 * applications. The constructor gives the view model the FileJobTemplate resource as its job
 * template. The view listens to the shared LaunchInfoManager's LaunchInfoAdding event only between
 * Loaded and Unloaded. For each request it asks the user to confirm, derives a main view mode from
 * the source type, switches to that view, and then has LaunchInfoManager load the request's files.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Swift.Shared.UI;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Controls;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Settings;
using Ellemex.Burn.Model;
using System.Diagnostics.CodeAnalysis;
using Ellemex.Burn.Model.ApplicationInterface;
using System.Windows.Interactivity;
using Ellemex.Recode.Settings.Dialog;
using Ellemex.Components.BusyIndicatorTools;

namespace Ellemex.Recode.Views
{
    public partial class TranscodeAudioJobListView : UserControl
    {
        #region Construct/Destruct

        public TranscodeAudioJobListView()
        {
            this.InitializeComponent();

            // Subscribing on Loaded rather than for the whole lifetime means the singleton
            // manager's event stops referencing this view once it leaves the visual tree.
            this.Loaded += new RoutedEventHandler(TranscodeAudioJobListView_Loaded);
            this.Unloaded += new RoutedEventHandler(TranscodeAudioJobListView_Unloaded);

            (this.DataContext as TranscodeFileJobListVM).JobTemplate = this.FindResource("FileJobTemplate") as DataTemplate;
        }

        void TranscodeAudioJobListView_Loaded(object sender, RoutedEventArgs e)
        {
            LaunchInfoManager.Instance.LaunchInfoAdding += new LaunchInfoManager.LaunchInfoAddEventHandler(Instance_LaunchInfoAdding);
        }

        void TranscodeAudioJobListView_Unloaded(object sender, RoutedEventArgs e)
        {
            // A newly built delegate still removes the earlier one, because delegates compare
            // equal when their target and method match.
            LaunchInfoManager.Instance.LaunchInfoAdding -= new LaunchInfoManager.LaunchInfoAddEventHandler(Instance_LaunchInfoAdding);
        }

        #endregion

        #region private
        void Instance_LaunchInfoAdding(object sender, LaunchInfoArgs e)
        {
            // BeginInvoke queues the work on this view's dispatcher and returns at once, so
            // whoever raised the event does not wait while the modal yes/no box is open.
            this.Dispatcher.BeginInvoke((Action)(
                () =>
                {
                    // A null argument or a No answer drops the request.
                    if (e != null && RecodeMessageBox.ShowYesNo(StringLoader.Load("idsImportingFromOtherApp"), StringLoader.Load("idsImportingMediaFiles")))
                    {
                        string viewModeValue = "MainViewMode.VideoTranscodingJobs";
                        // Every branch below replaces this starting value.
                        if (e.SourceType == SourceType.FromEllemexLaunch)//launcher app, treat it as adding music
                        {
                            viewModeValue = "MainViewMode.AudioTranscodingJobs";
                        }
                        else if (e.SourceType == SourceType.FromKwik)//kwik app launch, treat it as add videos.
                        {
                            viewModeValue = "MainViewMode.VideoTranscodingJobs";
                        }
                        else
                        {
                            // D2D and any other source read the mode from the file at FilePath;
                            // the fallback "MainViewMode.Undefined" causes the whole request to be
                            // skipped.
                            viewModeValue = LaunchInfoManager.Instance.GetViewModeFromXml(e.FilePath, "MainViewMode.Undefined");
                        }

                        if (viewModeValue != "MainViewMode.Undefined")
                        {
                            LaunchInfoManager.CloseAllDialogs(Application.Current.MainWindow);

                            //change the view mode first.
                            Locator.Instance.MasterVM.TrySelectView(viewModeValue);

                            // Example: a D2D file that yields the audio mode switches to the audio
                            // list, then LoadD2DXml runs; a source type not listed here changes
                            // the view but loads nothing.
                            switch (e.SourceType)
                            {
                                case SourceType.FromD2D:
                                    {
                                        LaunchInfoManager.Instance.LoadD2DXml(e.FilePath.Trim());
                                        break;
                                    }
                                case SourceType.FromKwik:
                                    {
                                        LaunchInfoManager.Instance.ParseKwikFileList(e.FilePath.Trim());
                                        break;
                                    }
                                case SourceType.FromEllemexLaunch:
                                    {
                                        LaunchInfoManager.Instance.LoadFromEllemexLaunch(e.FilePath.Trim());
                                        break;
                                    }
                            }
                        }
                    }
                }));
        }


        #endregion       
    }
}
