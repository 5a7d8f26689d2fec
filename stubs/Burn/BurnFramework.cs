// Stand-in for the maker's managed burn framework over BurnAPILib (Ellemex.Framework.Burn: engine, model, context,
// device view models); not the real library. Its one device is the disc folder recorder of BurnAPILib.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn
{
    public interface IBurnModel
    {
    }

    /// <summary>The devices of the burn model: here the one disc folder recorder.</summary>
    public sealed class BurnEngine : IDisposable
    {
        public BurnEngine(IBurnModel model)
        {
            Devices = new OpticalDeviceCollection { new OpticalDevice(DiscFolder.Configured) };
            Devices.CurrentItem = Devices[0];
        }

        public OpticalDeviceCollection Devices { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>The device list with a current device.</summary>
    public sealed class OpticalDeviceCollection : ObservableCollection<OpticalDevice>
    {
        private OpticalDevice currentItem;

        public event EventHandler CurrentChanged = delegate { };

        public OpticalDevice CurrentItem
        {
            get
            {
                return currentItem;
            }
            set
            {
                if (currentItem != value)
                {
                    currentItem = value;
                    CurrentChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    public sealed class BurnAPIBurnModel : IBurnModel, IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Ellemex.Framework.Burn.ViewModel
{
    public enum DriveStatus { NotReady, Ready, RemovableMedia }

    public enum MediaType { DVD_ANY }

    /// <summary>The disc in a device, read when the device was last refreshed.</summary>
    public sealed class DiscInDrive
    {
        internal DiscInDrive(IOpticalDevice recorder)
        {
            BurnAPIDiscStatus discStatus;
            BurnAPISessionStatus sessionStatus;
            recorder.GetDiscStatus(out discStatus, out sessionStatus);
            uint total, free, used;
            recorder.GetDiscCapacity(out total, out free, out used);
            IsBlank = discStatus == BurnAPIDiscStatus.BAS_EMPTY;
            MediaType = recorder.GetDiscType();
            CapacityBytes = (long)total * DiscFolder.SectorSize;
            FreeBytes = (long)free * DiscFolder.SectorSize;
            UsedBytes = (long)used * DiscFolder.SectorSize;
            var speeds = recorder.GetCurrentWriteSpeeds();
            CurrentWriteSpeeds = new HashSet<long>(speeds.Select(s => (long)s));
            LogicalWriteSpeeds = new HashSet<float>(speeds.Select(s => s / 1385f));
        }

        public bool IsBlank { get; private set; }

        public BurnAPIMediaType MediaType { get; private set; }

        public long CapacityBytes { get; private set; }

        public long FreeBytes { get; private set; }

        public long UsedBytes { get; private set; }

        /// <summary>Write speeds in kB/s.</summary>
        public HashSet<long> CurrentWriteSpeeds { get; private set; }

        /// <summary>Write speeds as multiples of 1x DVD speed.</summary>
        public HashSet<float> LogicalWriteSpeeds { get; private set; }
    }

    public sealed class OpticalDevice : DependencyObject
    {
        public static readonly DependencyProperty CurrentDiscInDriveProperty =
            DependencyProperty.Register("CurrentDiscInDrive", typeof(DiscInDrive), typeof(OpticalDevice));

        public static readonly DependencyProperty DiscRecognitionStatusProperty =
            DependencyProperty.Register("DiscRecognitionStatus", typeof(BurnAPIDiscStatus), typeof(OpticalDevice),
                                        new PropertyMetadata(BurnAPIDiscStatus.BAS_NO_MEDIUM));

        private readonly FolderRecorder recorder;

        internal OpticalDevice(DiscFolder folder)
        {
            recorder = new FolderRecorder(folder);
            MediaWriteSupport = new ReadOnlyCollection<MediaType>(new[] { MediaType.DVD_ANY });
            Refresh();
        }

        internal FolderRecorder Recorder
        {
            get { return recorder; }
        }

        public DiscInDrive CurrentDiscInDrive
        {
            get { return (DiscInDrive)GetValue(CurrentDiscInDriveProperty); }
            private set { SetValue(CurrentDiscInDriveProperty, value); }
        }

        public BurnAPIDiscStatus DiscRecognitionStatus
        {
            get { return (BurnAPIDiscStatus)GetValue(DiscRecognitionStatusProperty); }
            private set { SetValue(DiscRecognitionStatusProperty, value); }
        }

        public DriveStatus CurrentDriveStatus
        {
            get { return DiscRecognitionStatus == BurnAPIDiscStatus.BAS_UNSUPPORTED ? DriveStatus.NotReady : DriveStatus.Ready; }
        }

        public bool IsImageRecorder
        {
            get { return false; }
        }

        public ReadOnlyCollection<MediaType> MediaWriteSupport { get; private set; }

        public string UniqueMountID
        {
            get { return recorder.Folder.Path; }
        }

        public string ProductName
        {
            get { return recorder.GetProductName(); }
        }

        /// <summary>Reads the disc folder's state again.</summary>
        public void Refresh()
        {
            BurnAPIDiscStatus discStatus;
            BurnAPISessionStatus sessionStatus;
            recorder.GetDiscStatus(out discStatus, out sessionStatus);
            CurrentDiscInDrive = discStatus == BurnAPIDiscStatus.BAS_UNSUPPORTED ? null : new DiscInDrive(recorder);
            DiscRecognitionStatus = discStatus;
        }

        /// <summary>Empties the disc folder; false when the disc cannot be written.</summary>
        internal bool Erase()
        {
            var erased = recorder.Folder.IsUsable();
            if (erased)
            {
                recorder.Folder.Erase();
            }

            Refresh();
            return erased;
        }
    }

    public sealed class BurnAction
    {
        private readonly Func<bool> canStart;
        private readonly Action start;

        internal BurnAction(Func<bool> canStart, Action start)
        {
            this.canStart = canStart;
            this.start = start;
        }

        public bool CanStart
        {
            get { return canStart(); }
        }

        public void Start()
        {
            start();
        }
    }

    public sealed class BurnActions
    {
        internal BurnActions(BurnContext context)
        {
            Eject = new BurnAction(() => context.TargetDevice != null, () => context.TargetDevice.Recorder.TrayMove(true));
        }

        public BurnAction Eject { get; private set; }
    }

    /// <summary>The target device chosen for burning and the actions on it.</summary>
    public sealed class BurnContext : DependencyObject
    {
        public static readonly DependencyProperty TargetDeviceProperty =
            DependencyProperty.Register("TargetDevice", typeof(OpticalDevice), typeof(BurnContext));

        public BurnContext(IBurnModel model)
        {
            Actions = new BurnActions(this);
        }

        public OpticalDevice TargetDevice
        {
            get { return (OpticalDevice)GetValue(TargetDeviceProperty); }
            set { SetValue(TargetDeviceProperty, value); }
        }

        public BurnActions Actions { get; private set; }
    }

    /// <summary>The engine's devices as a list to bind to, filtered by the mode ("DVDRecordersOnly") and image recorder flag.</summary>
    public sealed class OpticalDevicesViewLocator
    {
        public BurnEngine BurnEngine { get; set; }

        public string DevicesFilterMode { get; set; }

        public bool ShowImageRecorder { get; set; }

        public IEnumerable<OpticalDevice> Devices
        {
            get
            {
                return BurnEngine == null
                           ? Enumerable.Empty<OpticalDevice>()
                           : BurnEngine.Devices.Where(d => (ShowImageRecorder || !d.IsImageRecorder)
                                                           && (DevicesFilterMode != "DVDRecordersOnly" || d.MediaWriteSupport.Contains(MediaType.DVD_ANY)))
                                               .ToList();
            }
        }
    }
}

namespace Ellemex.Framework.Burn.Presentation.Watchdog
{
    /// <summary>Namespace placeholder: nothing of it is used.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Ellemex.Burn.Model
{
    /// <summary>Namespace placeholder: nothing of it is used.</summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Ellemex.Burn.Model.ApplicationInterface
{
    /// <summary>Namespace placeholder: nothing of it is used.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
