/*
 * Imports a disc structure from a folder: the command shows a folder picker seeded with the
 * subclass's remembered folder and imports the picked path as the source type given at
 * construction. Subclasses only choose where LastImportFolder is stored.
 */
using System;
using System.Windows.Input;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Dialogs;
using Ellemex.License;
using Ellemex.Recode.Helper.GoogleAnalytics;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs
{
    public abstract class ImportPathBase : ImportTaskBaseWithLimitation
    {
        protected MediaSourceType _sourceType;

        /// <summary>
        /// Read to seed the picker and written after each successful pick.
        /// </summary>
        public abstract string LastImportFolder { get; protected set; }

        public ImportPathBase(string id, string tooltipId, MediaSourceType sourceType, LicenseLimitationId limitationId, bool isLicensed = true)
            : base(id, tooltipId, limitationId, isLicensed)
        {
            _sourceType = sourceType;
        }

        protected void StartImport(MediaSourceType sourceTypes, String[] paths)
        {
            Locator.Instance.HomeVM.ImportMedia(sourceTypes, paths);
        }

        public override ICommand Command
        {
            get
            {
                return new RelayCommand(arg =>
                {
                    // Unlicensed tasks never show the picker; the license helper handles the
                    // limitation.
                    if (!IsLicensed)
                    {
                        LicenseHelper.ConsumeLicenseLimitation(LicenseLimitationId);
                    }
                    else
                    {
                        string path = RecodePickerDialog.SelectFolder(LastImportFolder);
                        if (!String.IsNullOrEmpty(path))
                        {
                            // A null or empty path imports nothing. Setting IsFromDiscStruct to
                            // true marks this as a folder import for analytics.
                            GAnalyticsStateManager.Instance.IsFromDiscStruct = true;
                            // Stored before the import call, so the next picker opens at this
                            // folder.
                            LastImportFolder = path;
                            StartImport(_sourceType, new[] { path });
                        }
                    }
                });
            }
        }
    }
}
