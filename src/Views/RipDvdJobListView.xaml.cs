/*
 * Lists disc-ripping jobs and starts an import of a folder the user picks. While loaded, it
 * handles launch-info requests from other applications, but first asks the user to confirm and
 * drops the request on No. On load it reads the command line only if HomeView has not yet done so,
 * sharing HomeView's static flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Ellemex.Framework.UXLibrary.Dialogs;
using Ellemex.Recode.Controls;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Views
{
    public partial class RipDvdJobListView : JobListViewBase<RipDvdJobListVM>
    {
        public RipDvdJobListView()
        {
            InitializeComponent();

            // Launch-info handling is tied to the loaded state, so an unloaded instance gets no
            // requests.
            Loaded += new RoutedEventHandler(RipDvdJobListView_Loaded);
            Unloaded += new RoutedEventHandler(RipDvdJobListView_Unloaded);
        }

        void RipDvdJobListView_Loaded(object sender, RoutedEventArgs e)
        {
            LaunchInfoManager.Instance.LaunchInfoAdding += new Helper.LaunchInfoManager.LaunchInfoAddEventHandler(Instance_LaunchInfoAdding);

            // The flag is set before any check, and only a single .launchinfo.xml argument is
            // handled here. Other argument lists are left unread, and HomeView will skip them too
            // because the flag is already set.
            if (!HomeView._CommandLineArgsProcessed)
            {
                HomeView._CommandLineArgsProcessed = true;
                string[] commandLineArgs = (App.Current as App).CommandLineArgs;
                if (commandLineArgs != null)
                {
                    if ((commandLineArgs.Length == 1) &&
                        (!String.IsNullOrEmpty(commandLineArgs[0])) &&
                        (commandLineArgs[0].EndsWith(".launchinfo.xml", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        LaunchInfoManager.Instance.LoadD2DXml(commandLineArgs[0]);
                    }
                }
            }
        }

        void RipDvdJobListView_Unloaded(object sender, RoutedEventArgs e)
        {
            // A newly built delegate over the same method compares equal, so this removes the
            // subscription made on load.
            LaunchInfoManager.Instance.LaunchInfoAdding -= new Helper.LaunchInfoManager.LaunchInfoAddEventHandler(Instance_LaunchInfoAdding);
        }

        void Instance_LaunchInfoAdding(object sender, Helper.LaunchInfoArgs e)
        {
            // The confirmation and loading are queued on the dispatcher, so they run on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (e != null)
                {
                    // Yes is passed as the predefined button. When the dialog does not return
                    // true, nothing is loaded and the view stays as it is.
                    if (!RecodeMessageBox.ShowYesNo(StringLoader.Load("idsImportingFromOtherApp"), StringLoader.Load("idsImportingMediaFiles"), PredefinedButtonId.Yes))
                    {
                        return;
                    }

                    // The view is chosen the same way as in HomeView. Sources other than the app
                    // and Kwik read it from the XML file, and "MainViewMode.Undefined" means
                    // nothing happens.
                    string mode = "MainViewMode.VideoTranscodingJobs";
                    if (e.SourceType == Helper.SourceType.FromEllemexLaunch)
                    {
                        mode = "MainViewMode.AudioTranscodingJobs";
                    }
                    else if (e.SourceType == Helper.SourceType.FromKwik)
                    {
                        mode = "MainViewMode.VideoTranscodingJobs";
                    }
                    else
                    {
                        mode = LaunchInfoManager.Instance.GetViewModeFromXml(e.FilePath, "MainViewMode.Undefined");
                    }

                    if (mode != "MainViewMode.Undefined")
                    {
                        LaunchInfoManager.CloseAllDialogs(Application.Current.MainWindow);                              
                        Locator.Instance.MasterVM.TrySelectView(mode);

                        // Sources other than these three only cause a view switch.
                        switch (e.SourceType)
                        {
                            case Helper.SourceType.FromD2D:
                            {
                                LaunchInfoManager.Instance.LoadD2DXml(e.FilePath.Trim());
                                break;
                            }

                            case Helper.SourceType.FromKwik:
                            {
                                LaunchInfoManager.Instance.ParseKwikFileList(e.FilePath.Trim());
                                break;
                            }

                            case Helper.SourceType.FromEllemexLaunch:
                            {
                                LaunchInfoManager.Instance.LoadFromEllemexLaunch(e.FilePath.Trim());
                                break;
                            }
                        }
                    }
                }
            }));
        }

        #region AddDisk

        private void AddDisc_click(object sender, RoutedEventArgs e)
        {
            // The picker starts in the folder used last time. A null or empty result is treated as
            // a cancel.
            string rootFolder = Helper.RecodePickerDialog.SelectFolder(Locator.Options.DiscRipping.LastImportFolder);
            if (!string.IsNullOrEmpty(rootFolder))
            {
                // The folder is stored before the import, so the next picker opens there even if
                // the import fails.
                Locator.Options.DiscRipping.LastImportFolder = rootFolder;
                ViewModel.StartImport(new[] {rootFolder});
            }
        }

        #endregion
    }
}
