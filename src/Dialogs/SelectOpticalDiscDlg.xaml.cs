using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Dialogs
{
    /// <summary>
    /// Dialog for selecting an optical disc drive.
    /// </summary>
    public class SelectOpticalDiscDlg : CustomTaskListDlg<string>
    {
        TaskListVM _taskListVM;
        protected static bool IsWindowsXP = Environment.OSVersion.Version.Major < 6;

        public SelectOpticalDiscDlg(MediaSourceType mediaType = MediaSourceType.DVD)
            : base(string.Empty)
        {
            TextBlock txtDesign = new TextBlock();
            txtDesign.Text = StringLoader.Load("idsNoDiscInDrive");
            txtDesign.FontWeight = FontWeights.Bold;
            txtDesign.Margin = new Thickness(0, 10, 0, 30);
            AlternativeContentGrid.Children.Add(txtDesign);

            this._taskListVM = DataContext as TaskListVM;

            switch (mediaType)
            {
                case MediaSourceType.BD:
                case MediaSourceType.BD_DualLayer:
                case MediaSourceType.Stacked_BD:
                    txtHeader.Text = StringLoader.Load("idsImportBDTooltip");
                    Title = StringLoader.Load("idsImportBD");
                    break;
                default:
                    txtHeader.Text = StringLoader.Load("idsImportDVDTooltip");
                    Title = StringLoader.Load("idsImportDVD");
                    break;
            }

            this.Loaded += (sender, e) =>
                 {
                     AddDrives();

                     // subscribe to detector events for drive arrived and removed
                     DeviceDetector.DeviceArrived += this.HandleDeviceArrived;
                     DeviceDetector.DeviceRemoved += this.HandleDeviceRemoved;

                     // close the dlg, if there exists only one optical disc
                     if (_taskListVM.Tasks.Count == 1)
                     {
                         this.SelectedTask = _taskListVM.Tasks.FirstOrDefault();
                         this.Close();
                     }
                     else
                     {
                         this.AlternativeContentGrid.Visibility = (_taskListVM.Tasks.Any()) ?
                             System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                     }
                 };
            this.Unloaded += (sender, e) =>
                 {
                     DeviceDetector.DeviceArrived -= this.HandleDeviceArrived;
                     DeviceDetector.DeviceRemoved -= this.HandleDeviceRemoved;
                 };
        }

        private void AddDrives()
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                this.AddTaskForDrive(drive);
            }
        }

        private void AddTaskForDrive(DriveInfo drive)
        {
            if (drive.DriveType != DriveType.CDRom)
            {
                return;
            }

            var mediaLabel = string.Empty;
            System.Drawing.Icon driveIcon;
            int insertIndex;
            // get info only when the drive is ready
            try
            {
                if (drive.IsReady)
                {
                    mediaLabel = drive.VolumeLabel;
                }
                else
                {
                    if (IsWindowsXP)
                    {
                        var detectedAppFormat = new AppFormatCOM.Interop.AppFormatDetectorClass().Detect(drive.RootDirectory.FullName);
                        if (detectedAppFormat.ApplicationType == AppFormatCOM.Interop.AppTypes.UPA_BINARY_DVD ||
                             detectedAppFormat.ApplicationType == AppFormatCOM.Interop.AppTypes.UPA_BINARY_BD ||
                             detectedAppFormat.ApplicationType == AppFormatCOM.Interop.AppTypes.UPA_BINARY_DVD_3D)
                        {
                            // Under Windows XP when activating the standard dvd import dialog
                            // you get APP_BINARY_DVD when the disk is not ready, because of 
                            // some leftovers/content detection of AppFormat. In this case do not
                            // return, so it will appear in the optical disk list
                            mediaLabel = StringLoader.Load("idsUnknown");
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // if the inner-call to access device fails, we do not treat it as optical disc
                return;
            }

            // index which defines the position in the task list
            insertIndex = 0;

            // Sort logic for disc list
            foreach (TaskListVM.Task task in this._taskListVM.Tasks)
            {
                int res = string.Compare(drive.Name, task.Title);

                // The drive can appear twice if enumerated within a different RemovableMediaDetector event
                // Instead of asserting, we return and just skip displaying a drive twice
                if (res == 0)
                {
                    return;
                }

                if (res < 0)
                {
                    break;
                }

                insertIndex++;
            }

            driveIcon = Utils.GetIcon(drive.Name);
            using (driveIcon)
            using (var driveBitmap = driveIcon.ToBitmap())
            {
                this.AddTask(drive.Name, mediaLabel, drive.Name, BitmapUtils.BitmapToBitmapImage(driveBitmap), insertIndex);
            }
        }

        private void HandleDeviceArrived(object sender, DeviceDetectorEventArgs e)
        {
            var drives = DriveInfo.GetDrives().Where(i => i.Name == e.Path);

            if (drives.Any())
            {
                this.AddTaskForDrive(drives.FirstOrDefault());
                this.AlternativeContentGrid.Visibility = (_taskListVM.Tasks.Any()) ?
                      System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        private void HandleDeviceRemoved(object sender, DeviceDetectorEventArgs e)
        {
            var tasks = _taskListVM.Tasks.Where(i => i.Title == e.Path);

            if (tasks.Any())
            {
                _taskListVM.Tasks.Remove(tasks.FirstOrDefault());
                this.AlternativeContentGrid.Visibility = (_taskListVM.Tasks.Any()) ?
                    System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }
    }
}
