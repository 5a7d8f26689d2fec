/*
 * Home task that launches the media browser hub through a MiniHubManager, optionally right at
 * startup. It derives from the plain task base, so it has no upgrade badge; when unlicensed it
 * only advertises the hub limitation and never consumes it. The command is built once and handed
 * to the manager, which can then reach it.
 */
using System.Windows.Input;
using Ellemex.Recode.Resources;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Utilities;
using Ellemex.License;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForConvertMediaFiles
{
    public class ImportFromMiniHub : ImportTaskBase
    {
        private RelayCommand _runMiniHub;
        private MiniHubManager _miniHubManager = new MiniHubManager();
        public ImportFromMiniHub(bool licensed, bool firstStart)
            : base("idsImportFromMiniHub", licensed)
        {
            if (_miniHubManager == null)
                _miniHubManager = new MiniHubManager();
            // Cleared so the manager holds no command until Command is first read.
            _miniHubManager.RunMiniHubRC = null;
            // Auto-launch needs the option turned on, the hub installed and the first task built
            // in the process; when called from here, RunMiniHub finds no command yet, so no
            // CanExecute update is raised.
            if (Locator.Options.ImportOptions.LaunchEllemexMiniHubWithRecode && Utilities.Utils.IsEllemexMiniHubInstalled() && firstStart)
                RunMiniHub();
        }

        public override string Title
        {
            get
            {
                return string.Format(StringLoader.Load(AutomationID), _miniHubProductName);
            }
        }
        private static readonly string _miniHubProductName = "Ellemex MediaBrowser";

        public override ICommand Command
        {
            get
            {
                // Cached so the manager and the UI share one command instance.
                if (_runMiniHub == null)
                {
                    _runMiniHub = new RelayCommand(p =>
                    {
                        RunMiniHub();
                    }, p =>
                    {
                        return EnableMiniHubLink();
                    });
                    _miniHubManager.RunMiniHubRC = _runMiniHub;
                }
                return _runMiniHub;
            }
        }

        public override string TextToolTip
        {
            get
            {
                return string.Format(StringLoader.Load("idsImportFromMiniHubToolTip"), "Ellemex MediaHome");
            }
        }

        private void RunMiniHub()
        {
            if (!IsLicensed)
            {
                LicenseHelper.AdvertiseButDontConsume(LicenseLimitationId.Import_from_MiniHub);
                return;
            }
            if (_miniHubManager == null)
                _miniHubManager = new MiniHubManager();
            _miniHubManager.RunMiniHub();
            if (_runMiniHub != null)
                _runMiniHub.RaiseCanExecuteChanged();
        }

        private bool EnableMiniHubLink()
        {
            return true;
        }
    }
}
