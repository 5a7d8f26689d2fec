/*
 * Wraps the burn library for the application: one static burn model and engine are shared by all
 * instances, while each instance owns its own burn context. Drive list changes hook each device's
 * disc recognition status to a static handler raising the static OpticalMediaChanged event. When
 * the context's target device changes, the instance moves its disc watch to the new device, raises
 * TargetDeviceChanged and pushes the disc's write speeds through TargetWriteSpeedsChanged. The
 * dialog helpers lazily create one shared instance, and ReleaseStaticObjects disposes it before
 * the engine and model so its handlers are detached first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Ellemex.Recode.Resources;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Burn;
using Ellemex.Framework.Burn.BurnAPIModel;
using Ellemex.Framework.Burn.UI;
using Ellemex.Framework.Burn.ViewModel;
using BurnAPILib;

using System.ComponentModel;

namespace Ellemex.Recode.Helper
{
    [CLSCompliant(false)]
    public sealed class BurnHelper : IDisposable
    {
        /// <summary>
        /// Gets the burn engine.
        /// </summary>
        public BurnEngine BurnEngine
        {
            get
            {
                // Returns the engine shared by every instance; it stays null after
                // ReleaseStaticObjects until a new instance is constructed.
                return _burnEngine;
            }
        }

        /// <summary>
        /// Gets the burn context.
        /// </summary>
        public BurnContext BurnContext
        {
            get
            {
                return _burnContext;
            }
        }

        /// <summary>
        /// Gets the burn model.
        /// </summary>
        public IBurnModel BurnModel
        {
            get
            {
                return _burnModel;
            }
        }


        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The burn engine object.
        /// </summary>
        private static BurnEngine _burnEngine;

        /// <summary>
        /// The burn model object.
        /// </summary>
        private static IBurnModel _burnModel;

        /// <summary>
        /// The burn context object.
        /// </summary>
        private BurnContext _burnContext;

        /// <summary>
        /// Object for the target device.
        /// </summary>
        private OpticalDevice _targetDevice;




        /// <summary>
        /// Descriptor if the target device changed, so that the write speeds can also be changed.
        /// </summary>
        private DependencyPropertyDescriptor _dpdBurnContextTargetDevice;

        /// <summary>
        /// Descriptor if the target media changed, so that the write speeds can also be changed.
        /// </summary>
        private DependencyPropertyDescriptor _dpdBurnContextTargetMedia;

        /// <summary>
        /// Class instance for single access.
        /// </summary>
        private static BurnHelper _ellemexWPFInstance = null;





        /// <summary>
        /// Private constructor.
        /// </summary>
        private BurnHelper()
        {
            // do only init once.
            if (_burnModel == null)
                _burnModel = new BurnAPIBurnModel();

            // The engine is built on the shared model, so the model must exist before this line;
            // both survive individual instances and are released only by ReleaseStaticObjects.
            if (_burnEngine == null)
                _burnEngine = new BurnEngine(_burnModel);

            // Unlike engine and model, each instance gets a fresh context, so target device
            // selection is per instance.
            _burnContext = new BurnContext(_burnModel);

            // Observe for any changes for the device list and if a new media is in drive.
            _burnEngine.Devices.CollectionChanged -= DriveChange;
            _burnEngine.Devices.CollectionChanged += DriveChange; 
            // These are instance handlers on the static engine, so each constructed instance adds
            // its own subscription until Dispose removes it.
            _burnEngine.Devices.CurrentChanged += CurrentDeviceSelectionHasChanged;

            // Observe for changes in the target device and if a new media is in drive.
            _dpdBurnContextTargetDevice = DependencyPropertyDescriptor.FromProperty(BurnContext.TargetDeviceProperty, typeof(BurnContext));
            // The target media descriptor is not created here; it is set up the first time the
            // target device changes.
            _dpdBurnContextTargetDevice.AddValueChanged(_burnContext, BurnContextTargetDeviceChanged);
        }


        public delegate void OpticalMediaChangedHandler(object sender, OpticalMediaChangedArgs args);
        /// <summary>
        /// Initialized with an empty handler, so the event can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        public static event OpticalMediaChangedHandler OpticalMediaChanged = (a, b) => { };
        public class OpticalMediaChangedArgs : EventArgs
        {
            public OpticalDevice Device;
        }



        public delegate void TargetWriteSpeedsChangedHandler(object sender, TargetWriteSpeedArgs args);
        /// <summary>
        /// Raised only when the target disc reports at least one write speed; both sets are handed
        /// out as the disc provides them.
        /// </summary>
        public event TargetWriteSpeedsChangedHandler TargetWriteSpeedsChanged = (a, b) => { };
        public class TargetWriteSpeedArgs : EventArgs
        {
            public HashSet<long> WriteSpeeds;
            public HashSet<float> LogicalWriteSpeeds;
        }


        public delegate void TargetDeviceChangedHandler(object sender, OpticalMediaChangedArgs args);
        /// <summary>
        /// Reuses the media-change argument type; Device carries the newly selected target device.
        /// </summary>
        public event TargetDeviceChangedHandler TargetDeviceChanged = (a, b) => { };

        #region Construction/Destruction

        /// <summary>
        /// Returns an instance of the BurnHelper class with all fields initialized like in a WPF environment.
        /// </summary>
        /// <returns>Instance of the BurnHelper class.</returns>
        public static BurnHelper getNewInstance()
        {
            return new BurnHelper();
        }

		/// <summary>
		/// Converts a Joliet name into a name that only contains characters allowed in ISO names.
		/// </summary>
        public static String IsoFromJolietName(string instring)
        {
            // Builds the result one character at a time and keeps the input length: for example
            // "A/B?" becomes "A_B_", and any letter outside plain ASCII is also replaced.
            string IsoString = "";

            // create Compact Disc String
            string CDString = " !%&'()+,-.;=0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
            foreach (char character in instring)
            {
                if (CDString.IndexOf(character) == -1)
                {
                    // replace character with '_'
                    IsoString += "_";
                }
                else
                {
                    IsoString += character.ToString();
                }
            }

            return IsoString;
        }



        private void BurnContextTargetDeviceChanged(object sender, EventArgs e)
		{
			if (sender == null)
                return;

            var bc = sender as BurnContext;
            if (bc != null)
            {
                //Remove event handler from the old selected device
                if (_targetDevice != null && _targetDevice != bc.TargetDevice)
                    _dpdBurnContextTargetMedia.RemoveValueChanged(_targetDevice, BurnContextTargetMediaChanged);

                //Get the new selected device
                _targetDevice = bc.TargetDevice as OpticalDevice;
                // A target that is not an optical device clears _targetDevice and raises no event.
                if (_targetDevice == null)
                    return;

                // inform about this change.
                OpticalMediaChangedArgs args = new OpticalMediaChangedArgs();
                args.Device = _targetDevice;
                TargetDeviceChanged(this, args);

                // Watches the new device's disc-in-drive property so a disc swap in the target
                // drive refreshes the write speeds.
                _dpdBurnContextTargetMedia = DependencyPropertyDescriptor.FromProperty(OpticalDevice.CurrentDiscInDriveProperty, typeof(OpticalDevice));
                _dpdBurnContextTargetMedia.AddValueChanged(_targetDevice, new EventHandler(BurnContextTargetMediaChanged));

                //Update write speed list for the new selected device
                BurnContextTargetMediaChanged(_targetDevice, EventArgs.Empty);
            }
        }



        /// <summary>
        /// Event will be called if the selected media is changed inside the burn engine. This will initiate a refresh of the write speeds.
        /// </summary>
        /// <param name="sender">Sender of this message must be a OpticalDevice object.</param>
        /// <param name="e">Not evaluated.</param>
        private void BurnContextTargetMediaChanged(object sender, EventArgs e)
        {
            // Sender must be the device whose disc changed; this handler is only attached to
            // optical devices and called directly with _targetDevice.
            if (sender == null)
                throw new ArgumentNullException();

            OpticalDevice opticalDevice = sender as OpticalDevice;
            // Listeners are informed only when a disc is present and reports a non-empty write
            // speed list; a drive without a disc raises nothing.
            if (opticalDevice != null && 
                    opticalDevice.CurrentDiscInDrive != null && opticalDevice.CurrentDiscInDrive.CurrentWriteSpeeds != null && 
                    opticalDevice.CurrentDiscInDrive.CurrentWriteSpeeds.Count > 0)
            {
                Logger.Debug("BurnModel: The write speeds of the target device have changed");

                // fill data and inform listeners about this change.
                TargetWriteSpeedsChangedHandler handler = TargetWriteSpeedsChanged;
                if (handler != null)
                {
                    TargetWriteSpeedArgs args = new TargetWriteSpeedArgs();
                    args.WriteSpeeds = opticalDevice.CurrentDiscInDrive.CurrentWriteSpeeds;
                    args.LogicalWriteSpeeds = opticalDevice.CurrentDiscInDrive.LogicalWriteSpeeds;
                    handler(this, args);
                }
            }
        }
        #endregion


        #region Device and Disc Change handling

        /// <summary>
        /// Event handler for the CurrentDeviceSelectionHasChanged event.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void CurrentDeviceSelectionHasChanged(object sender, EventArgs e)
        {
            try
            {
                // The currently selected device is passed as sender, so MediaChange raises
                // OpticalMediaChanged for it; an ArgumentNullException from that path is ignored.
                MediaChange(_burnEngine.Devices.CurrentItem, e);
            }
            catch (ArgumentNullException)
            { }
        }


        /// <summary>
        /// Event handler for the CollectionChanged event.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Used to distinguish between OnReset, OnItemAdded, OnItemRemoved events.</param>
        private static void DriveChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // On a reset, every device in the list is hooked; added items are hooked and removed
            // items unhooked below, so each device's disc recognition status ends up routed to
            // MediaChange.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (OpticalDevice opticalDevice in _burnEngine.Devices)
                {
                	if (opticalDevice == null) continue;

                    DependencyPropertyDescriptor tmpDependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(OpticalDevice.DiscRecognitionStatusProperty, typeof(OpticalDevice));
                    tmpDependencyPropertyDescriptor.RemoveValueChanged(opticalDevice, new EventHandler(MediaChange));
                    tmpDependencyPropertyDescriptor.AddValueChanged(opticalDevice, new EventHandler(MediaChange));
                }
            }
            if (e.NewItems != null)
            {
                foreach (object tmpOpticalDevice in e.NewItems)
                {
                    OpticalDevice opticalDevice = tmpOpticalDevice as OpticalDevice;
                    if (opticalDevice == null) continue;

                    DependencyPropertyDescriptor tmpDependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(OpticalDevice.DiscRecognitionStatusProperty, typeof(OpticalDevice));
                    tmpDependencyPropertyDescriptor.AddValueChanged(opticalDevice, new EventHandler(MediaChange));
                }
            }
            if (e.OldItems != null)
            {
                foreach (object tmpOpticalDevice in e.OldItems)
                {
                    OpticalDevice opticalDevice = tmpOpticalDevice as OpticalDevice;
					if (opticalDevice == null) continue;
					
					DependencyPropertyDescriptor tmpDependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(OpticalDevice.DiscRecognitionStatusProperty, typeof(OpticalDevice));
					// Removal works with a new delegate because delegates to the same static
					// method compare equal.
					tmpDependencyPropertyDescriptor.RemoveValueChanged(opticalDevice, new EventHandler(MediaChange));
                }
            }
        }

        /// <summary>
        /// Event handler for the MediaChange event.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private static void MediaChange(object sender, EventArgs e)
        {
            if (sender != null)
            {
                OpticalDevice d = sender as OpticalDevice;
                {
                    // Non-optical senders are ignored, so OpticalMediaChanged always carries a
                    // device.
                    if (d != null)
                    {
                        OpticalMediaChangedArgs args = new OpticalMediaChangedArgs();
                        args.Device = d;
                        OpticalMediaChanged(sender, args);
                    }
                }
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BurnHelper()
        {
            // From the finalizer only the disposed flag is set; handlers are not unhooked here.
            Dispose(false);
        }
        #endregion



        #region WPF dialogs

        /// <summary>
        /// Opens the DiscInfo dialog. Use this method only from the main thread because it is blocking.
        /// Only one instance can be open.
        /// </summary>
        /// <param name="DefaultDevice">Predefine a default device.</param>
        public static void ShowDiscInfoDialog(OpticalDevice DefaultDevice = null)
        {
            // All dialogs share one lazily created instance, so the target device chosen here
            // stays set for later dialog calls.
            if (_ellemexWPFInstance == null)
                _ellemexWPFInstance = BurnHelper.getNewInstance();

            if (DefaultDevice != null)
                _ellemexWPFInstance.BurnContext.TargetDevice = DefaultDevice;
         
            var discInfo = new DiscInfoDialogWindow(_ellemexWPFInstance.BurnEngine, _ellemexWPFInstance.BurnContext);
            // Parenting to the application's main window keeps the dialog modal over it, which
            // requires Application.Current to exist.
            discInfo.Owner = System.Windows.Application.Current.MainWindow;
            discInfo.ShowDialog(); // blocking method means that a new dialog is not possible from another thread
        }

        /// <summary>
        /// Opens the erase media dialog. Use only this method from the main thread because it is blocking.
        /// </summary>
        /// <param name="DefaultDevice">Predefine a default device.</param>
        public static void ShowEraseDialog(OpticalDevice DefaultDevice = null)
        {
            if (_ellemexWPFInstance == null)
                _ellemexWPFInstance = BurnHelper.getNewInstance();

            if (DefaultDevice != null)
                _ellemexWPFInstance.BurnContext.TargetDevice = DefaultDevice;

            // Uses the same shared engine and context as the disc info dialog, so both see the
            // same target device.
            var erase = new EraseDiscDialogWindow(_ellemexWPFInstance.BurnEngine, _ellemexWPFInstance.BurnContext);
            erase.Owner = System.Windows.Application.Current.MainWindow;
            erase.ShowDialog();
        }
        #endregion


		/// <summary>
		/// Releases the static burn objects.
		/// </summary>
		public static void ReleaseStaticObjects()
        {
			// The shared instance is disposed first so its handlers come off the engine's device
			// list before the engine itself is disposed.
			if (_ellemexWPFInstance != null)
			{
		        _ellemexWPFInstance.Dispose();
		        _ellemexWPFInstance = null;
			}
				
            if (_burnEngine != null)
            {
                _burnEngine.Dispose();
                _burnEngine = null;
            }

            if (_burnModel != null)
            {
                ((IDisposable)_burnModel).Dispose();
                _burnModel = null;
            }            
        }
        
        #region IDisposable Members
        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        /// <param name="releaseManagedResources"></param>
        private void Dispose(bool releaseManagedResources)
        {
            // A second Dispose call does nothing because the flag is set on the first pass.
            if (!_disposed)
            {
                if (releaseManagedResources)
                {
                    // release references.
                    if (_burnContext != null)
                        _dpdBurnContextTargetDevice.RemoveValueChanged(_burnContext, new EventHandler(BurnContextTargetDeviceChanged));
                    if (_targetDevice != null)
                        _dpdBurnContextTargetMedia.RemoveValueChanged(_targetDevice, new EventHandler(BurnContextTargetMediaChanged));
                    if (_burnEngine != null)
                    {
                        // Only this instance's handlers are detached; the static engine and model
                        // stay alive for other instances.
                        _burnEngine.Devices.CurrentChanged -= CurrentDeviceSelectionHasChanged;
                    }
                }

                _disposed = true;
            }
        }
        #endregion


        /// <summary>
        /// Saving the burn log file of the burn progress with an file dialog.
        /// </summary>
        /// <param name="burnProgress">The burn progress object.</param>
        /// <param name="title">Naming title of the log file.</param>
        public static void SaveBurnLog(IBurnProgress burnProgress, string title)
        {
            if (burnProgress == null)
                return;

            string _szFilter    = StringLoader.Load("idsSaveBurnLogFileCaption");
            string _szTypeDescr = StringLoader.Load("idsSaveBurnLogFileFilterDescription") + " (*.log)|*.log";

            SaveFileDialog dlg = new SaveFileDialog();       // construct a standard 'save' dialog box object
            dlg.DefaultExt     = ".log";                         // 'log' extension by default
            dlg.Filter         = _szTypeDescr;              // set the log file filter
            dlg.InitialDirectory = Locator.Options.Pathes.BurnLogFilePath;//  the last path used shod be here!
            dlg.FileName = title + ".log";
                            
            // ShowDialog returns a nullable bool, so only an explicit OK writes the file; cancel
            // leaves the stored log path unchanged.
            if(dlg.ShowDialog() == true)
            {
                // The log content is the final error report from the burn progress, written as one
                // block of text.
                string finalErrorReport = burnProgress.GetFinalErrorReport();
                using (StreamWriter burnLog = new StreamWriter(dlg.FileName))
                {
                    burnLog.Write(finalErrorReport);
                }
                // The chosen folder is stored with a trailing backslash and used as the initial
                // directory the next time a log is saved.
                Locator.Options.Pathes.BurnLogFilePath = Path.GetDirectoryName(dlg.FileName) + "\\";
            }
        }

    }
}
