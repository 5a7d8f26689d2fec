/*
 * Adds optical burning settings to a media content job: it creates a burn helper on first use,
 * picks a DVD-capable recorder for the job and keeps recorder availability in step with the device
 * list. The constructor subscribes to device-list and target-device events and picks a drive once.
 * Each device-list change repeats that pick and recomputes availability, and when no recorder is
 * available a DISC target on the main job list is switched to ISO. Copies, disc name and speed are
 * stored on the job, and the chosen recorder's ID is written back to the job and to the options so
 * a later pick can prefer it. Dispose detaches both events before disposing the helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
	public abstract class BurningJobVM : MediaContentJobVM
	{
		#region Fields

		private BurnHelper _burnHelper;
		private OpticalDevicesViewLocator _ODViewLocator;
		private bool _isrecorderAvailable;
		private bool _isBurnToDiscAvailable;
		private bool _bDriveSet;
	    private RelayCommand _discInfoCommand;
	    private RelayCommand _eraseDiscCommand;

		#endregion Fields

		#region Construction

		/// <summary>
		/// 	... not derivable from ProfileVM how to burn a job
		/// </summary>
		/// <param name = "job"></param>
		public BurningJobVM(Ellemex.Recode.JobManager.RecodeJob job)
			: base(job)
		{
			// Going through the BurnHelper property creates the helper here, so both events are
			// attached to the same instance that Dispose later detaches them from.
			BurnHelper.TargetDeviceChanged += TargetDeviceChangedHandler;
			BurnHelper.BurnEngine.Devices.CollectionChanged += DriveChange;
			CheckDrivesOnJobSettings();
		}

		#endregion Construction

		#region Methods

		private void CheckDrivesOnJobSettings()
		{
			// Once a drive has been chosen this method does nothing, so later device changes never
			// replace that choice.
			if (!_bDriveSet)
			{
				// The first pass looks only at the device whose mount ID equals the saved one, and
				// accepts it only if it writes DVD media and is not an image recorder. For
				// example, a saved ID that names an image recorder falls through to the second
				// pass.
				if (Job.RecoderID != "") //last drive saved
				{
					foreach (OpticalDevice device in BurnHelper.BurnEngine.Devices)
					{
						if (device.UniqueMountID != Job.RecoderID)
						{
							continue;
						}
						if (!device.MediaWriteSupport.Contains(MediaType.DVD_ANY) || device.IsImageRecorder)
						{
							continue;
						}
						BurnHelper.BurnContext.TargetDevice = device;
						IsRecorderAvailable = true;
						IsBurnToDiscAvailable = true; // bad device possible!
						_bDriveSet = true;
						ReportPropertyChanged("SelectedRecorder");
						return;
					}
				}
				// The second pass takes the first device in list order that writes DVD media and
				// is not an image recorder. If none qualifies, _bDriveSet stays false and the next
				// device change tries again.
				if (!_bDriveSet)
				{
					foreach (OpticalDevice device in BurnHelper.BurnEngine.Devices)
					{
						if (!device.MediaWriteSupport.Contains(MediaType.DVD_ANY) || device.IsImageRecorder)
						{
							continue;
						}
						BurnHelper.BurnContext.TargetDevice = device;
						IsRecorderAvailable = true;
						IsBurnToDiscAvailable = true; // bad device possible!
						_bDriveSet = true;
						return;
					}
				}
			}
		}

		/// <summary>
		/// 	... not derivable from ProfileVM enumerate Recorders, disable false drives
		/// </summary>
		private void DriveChange(object sender, NotifyCollectionChangedEventArgs e)
		{
			CheckDrivesOnJobSettings();
			// found marks a real DVD writer. found2 marks a non-image drive that is not a DVD
			// writer but reports removable media, and it still counts toward
			// IsBurnToDiscAvailable.
			bool found = false;
			bool found2 = false;
            foreach (OpticalDevice device in BurnHelper.BurnEngine.Devices)
            {
				if (!device.IsImageRecorder)
				{
					if (device.MediaWriteSupport.Contains(MediaType.DVD_ANY))
					{
						found = true;
						// The loop stops at the first DVD writer, so found2 only reflects devices
						// listed before it; the result is the same either way, because found alone
						// makes burning available.
						break;
					}

					if (device.CurrentDriveStatus == DriveStatus.RemovableMedia)
					{
						found2 = true;
					}
				}
			}
            // These run after CheckDrivesOnJobSettings, so they override the values that method
            // set. A false IsRecorderAvailable can also switch the main target to ISO.
            IsRecorderAvailable = found;
			IsBurnToDiscAvailable = found || found2;
			
		}



		/// <summary>
		/// 	lazily created BurnHelper instance
		/// </summary>
		private BurnHelper BurnHelper
		{
			get
			{
				return _burnHelper ?? (_burnHelper = BurnHelper.getNewInstance());
			}
		}

		/// <summary>
		/// 	not derivable from ProfileVM
		/// </summary>
		public OpticalDevice SelectedRecorder
		{
			get
			{
				return BurnHelper.BurnContext.TargetDevice;
			}
			set
			{
				BurnHelper.BurnContext.TargetDevice = value;
				ReportPropertyChanged("SelectedRecorder");
			}
		}

		/// <summary>
		/// 	of  OpticalDevicesViewLocator from BurnEngine ... not derivable from ProfileVM
		/// </summary>
		public OpticalDevicesViewLocator ViewLocator
		{
			get
			{
				// Created once on first access. It lists only DVD recorders and hides image
				// recorders, the same kind of device the drive pick accepts.
				return _ODViewLocator ?? (_ODViewLocator = new OpticalDevicesViewLocator { BurnEngine = BurnHelper.BurnEngine, DevicesFilterMode = "DVDRecordersOnly", ShowImageRecorder = false });
			}
		}

		/// <summary>
		/// 	true, if burn drives are available, not derivable from ProfileVM
		/// </summary>
		public bool IsBurnToDiscAvailable
		{
			get
			{
				return _isBurnToDiscAvailable;
			}
			set
			{
				_isBurnToDiscAvailable = value;
				ReportPropertyChanged("IsBurnToDiscAvailable");
			}
		}

        /// <summary>
        /// true, if a recorder is available; otherwise a selected disc target is switched to ISO
        /// </summary>
        public bool IsRecorderAvailable
        {
            get
            {
                return _isrecorderAvailable;
            }
            set
            {
                _isrecorderAvailable = value;
                ReportPropertyChanged("IsRecorderAvailable");
                // When no recorder is available, a current DISC target on the main job list is
                // replaced by the first ISO target in AllTargets. If there is no ISO target, the
                // target stays DISC.
                if(!_isrecorderAvailable)
                {
                    RipDvdJobListVM mainVm = Locator.Instance.RipDvdJobListVM;
                    if (mainVm != null && mainVm.CurrentTarget != null)
                    {
                        if (mainVm.CurrentTarget.ID == TargetType.DISC)
                        {
                            IEnumerable<Target> result = mainVm.AllTargets.Where(target => target.ID == TargetType.ISO);
                            if (result.Any())
                            {
                                mainVm.CurrentTarget = result.ElementAt(0);
                            }
                        }
                    }
                }
                
            }
        }

	    /// <summary>
		/// 	number of copies, not derivable from ProfileVM
		/// </summary>
		public uint CurrentCopies
		{
			get
			{
				return (uint)Job.Copies;
			}
			set
			{
				if (value != Job.Copies)
				{
					// Zero and uint.MaxValue are replaced by 1, so setting 0 stores 1 and setting
					// 3 stores 3. A value equal to Job.Copies stores nothing and raises nothing.
					if (value > 0 && value < uint.MaxValue)
					{
						Job.Copies = (int)value;
					}
					else
					{
						Job.Copies = 1;
					}
					ReportPropertyChanged("CurrentCopies");
				}
				
			}
		}

		/// <summary>
		/// 	burn label, not derivable from ProfileVM
		/// </summary>
		public string CurrentDiscName
		{
			get
			{
				return Job.DiscName;
			}
			set
			{
				// Keeps at most the first 15 characters, so a 20-character label is cut to 15. The
				// value must not be null, since Substring is called on it.
				Job.DiscName = value.Substring(0, Math.Min(value.Length, 15));
				ReportPropertyChanged("CurrentDiscName");
			}
		}

		/// <summary>
		/// 	burn speed, not derivable from ProfileVM
		/// </summary>
		public BurnSpeed CurrentSpeed
		{
			get
			{
				return (BurnSpeed)Job.RecorderSpeed;
			}
			set
			{
				// The speed is stored on the job as its integer value and also kept in the options
				// as the last chosen speed.
				Job.RecorderSpeed = (int)value;
                Locator.Options.DiscRipping.LastSelectedBurnSpeed = value;
				ReportPropertyChanged("CurrentSpeed");
			}
		}


        /// <summary>
        /// Command for DiscInfo
        /// </summary>
	    public ICommand DiscInfoCommand
	    {
	        get
	        {
	            // The command is built on first access and reused afterwards.
	            if (_discInfoCommand == null)
	            {
	                _discInfoCommand = new RelayCommand(a =>
	                    {
	                        BurnHelper.ShowDiscInfoDialog(null);
	                    });
	            }
	            return _discInfoCommand;
	        }
	    }

        /// <summary>
        /// Command for EraseDisc
        /// </summary>
        public ICommand EraseDiscCommand
	    {
            get
            {
                // Built once on first access, the same way as DiscInfoCommand.
                if (_eraseDiscCommand == null)
                {
                    _eraseDiscCommand = new RelayCommand(a =>
                    {
                        BurnHelper.ShowEraseDialog(null);
                    });
                }
                return _eraseDiscCommand;
            }
	    }


	    /// <summary>
	    /// 	save the new drive, if changed
	    /// </summary>
	    public void TargetDeviceChangedHandler(object sender, BurnHelper.OpticalMediaChangedArgs args)
	    {
	        // A null argument is ignored and nothing is saved.
	        if (args == null) return;

	        // Stores the mount ID in the job and in the options, so the first pass of
	        // CheckDrivesOnJobSettings can match this device later.
	        Job.RecoderID = args.Device.UniqueMountID;
            Locator.Options.DiscRipping.LastSelectedRecorder = args.Device.UniqueMountID;
	    }

	    /// <summary>
	    /// 	returns the reason, why the job can´t start
	    /// </summary>
		public override RecodeCanStart CanStart()
		{
			RecodeCanStart result = base.CanStart();
			// A failing base check is returned unchanged. Only jobs with a disc target also need a
			// non-zero copy count and a chosen device.
			if (result != RecodeCanStart.Yes)
			{
				return result;
			}

			if (CurrentBaseProfileInfo.TargetTypeID.ID == TargetType.DISC)
			{
				if ((CurrentCopies <= 0) || (BurnHelper.BurnContext.TargetDevice == null))

				{
					return RecodeCanStart.No;
				}
			}
			return RecodeCanStart.Yes;
		}

		/// <summary>
		/// 	returns the name of errors of some properties, if they are wrong!
		/// </summary>
		public override string this[string propertyName]
		{
			get
			{
				// Error text exists only for disc targets: "err" for zero copies or for no
				// selected recorder. Every other case returns an empty string.
				if (CurrentBaseProfileInfo.TargetTypeID.ID == TargetType.DISC)
				{
					if ((propertyName == "CurrentCopies" && (CurrentCopies <= 0)) || (propertyName == "SelectedRecorder" && (SelectedRecorder == null)))
					{
						return "err";
					}
				}
				return string.Empty;
			}
		}


		/// <summary>
		/// 	Release memory
		/// </summary>
		protected override void Dispose(bool releaseManagedResources)
		{
			if (IsDisposed)
			{
				return;
			}

			if (releaseManagedResources)
			{
				// Uses the field rather than the BurnHelper property, so disposing never creates a
				// helper. The events are detached before the helper is disposed.
				if (_burnHelper != null)
				{
					_burnHelper.BurnEngine.Devices.CollectionChanged -= DriveChange;
					_burnHelper.TargetDeviceChanged -= TargetDeviceChangedHandler;
					_burnHelper.Dispose();
				}
			}

			base.Dispose(releaseManagedResources);
		}

		#endregion Methods
	}
}
