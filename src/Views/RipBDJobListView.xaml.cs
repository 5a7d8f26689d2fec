/*
 * Lets the user pick a disc folder to import and, on first load, loads a launch-info XML passed as
 * the only command-line argument. While loaded, it asks the user whether to accept files pushed
 * through LaunchInfoManager, then switches the main view and loads them with the same flow as the
 * playback view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Recode.ViewModels;
using Application = System.Windows.Application;

namespace Ellemex.Recode.Views
{
  /// <summary>
  /// Interaction logic for RipBDJobListView.xaml
  /// </summary>
  public partial class RipBDJobListView
  {
    public RipBDJobListView()
    {
      InitializeComponent();
      Loaded += RipBDJobListView_Loaded;
      Unloaded += RipBDJobListView_Unloaded;
    }

    void RipBDJobListView_Loaded(object sender, RoutedEventArgs e)
    {
      LaunchInfoManager.Instance.LaunchInfoAdding += Instance_LaunchInfoAdding;
      // The flag is a static field on HomeView; once it is set, this check skips argument
      // processing for the rest of the run.
      if (!HomeView._CommandLineArgsProcessed)
      {
        HomeView._CommandLineArgsProcessed = true;

        var args = (Application.Current as App).CommandLineArgs;
        // Only a single non-empty argument ending in .launchinfo.xml, compared case-insensitively,
        // is loaded. For example, "disc.LaunchInfo.xml" matches, while two arguments or any other
        // ending are ignored.
        if (args != null && args.Length == 1 && !string.IsNullOrEmpty(args[0]))
        {
          if (args[0].EndsWith(".launchinfo.xml", StringComparison.CurrentCultureIgnoreCase))
          {
            LaunchInfoManager.Instance.LoadD2DXml(args[0]);
          }
        }
      }
    }

    private void RipBDJobListView_Unloaded(object sender, RoutedEventArgs e)
    {
      LaunchInfoManager.Instance.LaunchInfoAdding -= Instance_LaunchInfoAdding;
    }

    private void AddDisc_click(object sender, RoutedEventArgs e)
    {
      // A null or empty result starts no import and keeps the remembered folder. Otherwise the
      // folder becomes the next start folder and is imported as a one-element list.
      string path = RecodePickerDialog.SelectFolder(Locator.Options.BD.LastImportFolder);

      if (!string.IsNullOrEmpty(path))
      {
        Locator.Options.BD.LastImportFolder = path;
        ViewModel.StartImport(new[]{path});
      }
    }

    private void Instance_LaunchInfoAdding(object sender, LaunchInfoArgs e)
    {
      // Same flow as the playback view's handler: after a confirmed prompt on the dispatcher
      // thread, the view mode comes from the source type or the XML, and MainViewMode.Undefined
      // aborts. Otherwise dialogs are closed, the view is switched and the file list at the
      // trimmed path is loaded.
      Dispatcher.BeginInvoke((Action)(() =>
      {
        // ask the user in case someone (e.g. 07 suite ) pushes files to Recode
        if (e != null && RecodeMessageBox.ShowYesNo(StringLoader.Load("idsImportingFromOtherApp"), StringLoader.Load("idsImportingMediaFiles")))
        {
          var viewMode = "MainViewMode.VideoTranscodingJobs";

          if (e.SourceType == SourceType.FromEllemexLaunch)
          {
            viewMode = "MainViewMode.AudioTranscodingJobs";
          }
          else
          {
            viewMode = e.SourceType == SourceType.FromKwik ? "MainViewMode.VideoTranscodingJobs" : LaunchInfoManager.Instance.GetViewModeFromXml(e.FilePath, "MainViewMode.Undefined");
          }
          switch (viewMode)
          {
            case "MainViewMode.Undefined":
              break;
            default: // working around the error that the Kwik or the Launch import createds an overlay in the player part
              LaunchInfoManager.CloseAllDialogs(((App) App.Current).MainWindow); // should be unnecessary, but there for robustness
              Locator.Instance.MasterVM.TrySelectView(viewMode);
              switch (e.SourceType)
              {
                case SourceType.FromD2D:
                  LaunchInfoManager.Instance.LoadD2DXml(e.FilePath.Trim());
                  break;
                case SourceType.FromKwik:
                  LaunchInfoManager.Instance.ParseKwikFileList(e.FilePath.Trim());
                  break;
                case SourceType.FromEllemexLaunch:
                  LaunchInfoManager.Instance.LoadFromEllemexLaunch(e.FilePath.Trim());
                  break;
              }
              break;
          }
        }
      }));
    }
  }
}
