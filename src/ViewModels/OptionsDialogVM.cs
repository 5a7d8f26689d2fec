/*
 * Provides the view model behind an options dialog. It edits a private RecodeOptions copy of
 * Locator.Options, so changes can be dropped, and only SaveOptions copies the edits back and
 * persists them. The constructor creates the collections and calls InitOptions, which builds the
 * warning checkbox tree, the device list, the custom profile list and the per-processor list.
 * After that, the constructor hooks delete events on the language items. Profile actions go
 * through JobStack.JobManager and its dialogs instead of the copy, and they set
 * _profileAndDeviceDirty so that ApplyPermanentChanges later refreshes the job presenter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Ellemex.Framework.UXLibrary.Dialogs;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.SubOptions;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Resources;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Ellemex.Recode.ViewModels
{
    public sealed class OptionsDialogVM : ViewModelBase, INotifyPropertyChanged, IDefaultButtonFocus
    {
        /// <summary>
        /// Raises MoveFocusToDefaultButtonEvent with this view model as sender and EventArgs.Empty,
        /// whatever sender and args came in.
        /// </summary>
        public void FireMoveFocusToDefaultButtonEvent(object sender, EventArgs args)
        {
            MoveFocusToDefaultButtonEvent(this, EventArgs.Empty);
        }
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate even when
        /// nothing has subscribed.
        /// </summary>
        public event MoveFocusToDefaultButton MoveFocusToDefaultButtonEvent = (a, b) => { };
        #region commands
        private void BrowseForTempOutputPath()
        {
            // The folder picker opens at the current temp path. A null or empty result, as on
            // cancel, leaves DefaultTempPath untouched. Assigning it also writes
            // Options.Pathes.TempPath through the property setter.
            string selectedFolder = RecodePickerDialog.SelectFolder( Options.Pathes.TempPath );
            if(!string.IsNullOrEmpty( selectedFolder ))
                DefaultTempPath = selectedFolder;
        }
        private RelayCommand _browseTempPathCommand;
        public ICommand BrowseTempPathCommand
        {
            // The command is created once on first read and then reused. No CanExecute predicate
            // is given, so the button stays enabled.
            get { return _browseTempPathCommand ?? ( _browseTempPathCommand = new RelayCommand(a=>BrowseForTempOutputPath()) ); }
        }

        private void AddAudioLanguage()
        {
            // The language dialog opens with the current audio list preselected and is owned by
            // the main window. Only a true result applies the selection; false or null changes
            // nothing.
            Window dlg = new DVDLanguageSelection
            {
                PreselectedStrings = Options.OutputOptions.ListOfPreselectedLanguagesForAudio
            };
            dlg.Owner = Application.Current.MainWindow;
            bool? result = dlg.ShowDialog();
            if( result == true )
            {
                // This replaces the whole collection with the list returned by GetSelectionList.
                // Because of that, the binding must be notified and the delete handlers must be
                // attached to the new items.
                Options.OutputOptions.ListOfPreselectedLanguagesForAudio = ((DVDLanguageSelection)dlg).GetSelectionList();
                ReportPropertyChanged( "ListOfPreselectedLanguagesForAudio" ); //necessary to update the GUI for this changed property
                // Passing reset true detaches the handler before attaching it, so an item that
                // already had the handler does not get it twice.
                RegisterAudioListeItems( true );
            }
        }
        //from the moment where a change is done in options dialog OptionsButton is activated and options are saved via a extra button
        //since the changes are done in vm options, changes are also applied to global variable and then it is not possible to reject changes
        //so instead of binding to the options it is better to use this methodology
        private void RegisterAudioListeItems( bool reset )
        {
            // With reset set, AudioLangListStateChanged is first removed from every item in the
            // current list. Removing a C# event handler that was never attached does nothing, so
            // this step is harmless for fresh items.
            if( reset )
            {
                foreach( StringListItemWithDeleteButton item in Options.OutputOptions.ListOfPreselectedLanguagesForAudio )
                {
                    item.DeleteSelectedItemEvent -= AudioLangListStateChanged;
                }
            }
            // Attaches the delete handler to each item. When the user clicks an item's delete
            // button, the item is removed from the options copy.
            foreach( StringListItemWithDeleteButton item in Options.OutputOptions.ListOfPreselectedLanguagesForAudio )
            {
                item.DeleteSelectedItemEvent += AudioLangListStateChanged;
            }
        }
        /// <summary>
        /// Reads from the options copy on every call. This is why replacing the list in
        /// AddAudioLanguage needs a property-changed notification.
        /// </summary>
        public ObservableCollection<StringListItemWithDeleteButton> ListOfPreselectedLanguagesForAudio
        {
            get { return Options.OutputOptions.ListOfPreselectedLanguagesForAudio; }
        }
        public ObservableCollection<StringListItemWithDeleteButton> ListOfPreselectedLanguagesForSubtitle
        {
            get { return Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle; }
        }
        private void AddSubtitleLanguage()
        {
            // Works like AddAudioLanguage for subtitles, except that here the handlers are
            // re-registered before the GUI is notified.
            Window dlg = new DVDLanguageSelection
            {
                PreselectedStrings = Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle
            };
            dlg.Owner = Application.Current.MainWindow;
            bool? result = dlg.ShowDialog();
            if( result == true )
            {
                Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle = ((DVDLanguageSelection)dlg).GetSelectionList();
                RegisterSubtitleLanguageListeItems( true );
                ReportPropertyChanged( "ListOfPreselectedLanguagesForSubtitle" );
            }
        }
        private void RegisterSubtitleLanguageListeItems( bool reset )
        {
            // With reset set, SubtitleLangListStateChanged is removed from every current item
            // before being added again, so no item ends up with duplicate subscriptions.
            if( reset )
            {
                foreach( StringListItemWithDeleteButton item in Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle )
                {
                    item.DeleteSelectedItemEvent -= SubtitleLangListStateChanged;
                }
            }
            foreach( StringListItemWithDeleteButton item in Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle )
            {
                item.DeleteSelectedItemEvent += SubtitleLangListStateChanged;
            }
        }
        private void CreateCustomProfile()
        {
            // A device must be selected. Its full RecodeDevice is looked up by name, because the
            // selection holds only a light copy.
            if( SelectedDeviceForCustomProfile == null )
                return;

            RecodeDevice currentRecodeDevice = JobStack.JobManager.GetDeviceByName( SelectedDeviceForCustomProfile.Name );
            RecodeBaseProfile originProfile = RecodeJobManager.MasterCustomProfile;
            RecodeBaseProfile newProfile = new RecodeBaseProfile();
            if( currentRecodeDevice == null || originProfile == null || newProfile == null )
                return;
            // The new profile takes its settings from the master custom profile. ParentGUID is set
            // afterwards so that it points at the master, and the name is fixed to "Custom".
            newProfile.CopyFrom( originProfile, true );
            //simulate a profile that derives from custom profile
            newProfile.ParentGUID = originProfile.GUID;
            newProfile.ProfileName = "Custom";
            IEncoder encoder = EncoderFactory.CreateEncoder( newProfile, 1 );

            if( encoder != null )
            {
                // Encoder properties are set from the new profile before the edit dialog receives
                // the encoder.
                EncoderFactory.SetEncoderProperties( encoder, newProfile, null, false );
                EditProfileDlg dlgCreateCustomProfile = new EditProfileDlg( newProfile, currentRecodeDevice, encoder, MediaSourceType.DVD, null, false );
                if( dlgCreateCustomProfile != null )
                {
                    dlgCreateCustomProfile.Owner = _dialog;
                    dlgCreateCustomProfile.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Places the edit dialog 50 pixels right of and below the options dialog. The
                    // pixel offsets are converted because WPF Left and Top are in
                    // device-independent units.
                    dlgCreateCustomProfile.Left = _dialog.Left + NativeMethods.ConvertPixelToDIU( 50 );
                    dlgCreateCustomProfile.Top = _dialog.Top + NativeMethods.ConvertPixelToDIU( 50 );

                    // Finds the monitor holding the options dialog so the edit dialog can be kept
                    // inside that monitor's work area.
                    IntPtr monitor = NativeMethods.MonitorFromWindow( new WindowInteropHelper( _dialog ).Handle, 2 );
                    if( monitor != IntPtr.Zero )
                    {
                        NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                        NativeMethods.GetMonitorInfo( monitor, monitorInfo );

                        // The horizontal clamp is Left = max(workLeft, min(workRight - Width,
                        // Left)). For example, with a work area of 0..1920, Width 800 and Left
                        // 1500, min gives 1120 and max keeps 1120, so the right edge stays on
                        // screen. If the dialog is wider than the work area, max wins and the left
                        // edge is pinned to workLeft.
                        dlgCreateCustomProfile.Left = Math.Max( NativeMethods.ConvertPixelToDIU( monitorInfo.rcWork.Left ),
                            Math.Min( NativeMethods.ConvertPixelToDIU( monitorInfo.rcWork.Right ) - dlgCreateCustomProfile.Width, dlgCreateCustomProfile.Left ) );

                        // Applies the same clamp vertically, using the work area's Top and Bottom
                        // and the dialog Height.
                        dlgCreateCustomProfile.Top = Math.Max( NativeMethods.ConvertPixelToDIU( monitorInfo.rcWork.Top ),
                            Math.Min( NativeMethods.ConvertPixelToDIU( monitorInfo.rcWork.Bottom ) - dlgCreateCustomProfile.Height, dlgCreateCustomProfile.Top ) );

                    }

                    dlgCreateCustomProfile.ShowDialog();
                    // Reloads the profile list after the dialog closes, whatever its result was.
                    SetCustomProfiles();
                }
            }
        }
        private void ExportCustomProfile()
        {
            // Needs a selected list item that carries a profile. Otherwise nothing is exported.
            if( SelectedCustomProfile == null || SelectedCustomProfile.Profile == null )
                return;
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = StringLoader.Load( "idsXmlFileExtension" ),
                FileName = SelectedCustomProfile.Profile.ProfileName
            };
            if( saveFileDialog.ShowDialog() == true )
            {
                // Wraps the profile node in RecodeBaseProfileUser/BaseProfiles, which is the exact
                // structure DoImportCustomProfile checks for on import.
                XElement exportProfile = new XElement( "RecodeBaseProfileUser",new XElement("BaseProfiles",SelectedCustomProfile.Profile.SaveToNode() ));
                XmlDoc xdoc = new XmlDoc( exportProfile );
                xdoc.Save( saveFileDialog.FileName );
            }
        }
        private void ImportCustomProfile()
        {
            bool canceled = false;
            // There are three outcomes. Cancelled returns silently, a failure shows a message box
            // that uses the same text for message and caption, and success reloads the profile
            // list.
            bool importSuccessful = DoImportCustomProfile( out canceled );
            if( false == canceled )
            {
                if( false == importSuccessful )
                {
                    RecodeMessageBox.Show( StringLoader.Load( "idsFailedToImport" ), StringLoader.Load( "idsFailedToImport" ) );
                    return;
                }

                SetCustomProfiles();
            }
        }
        private bool DoImportCustomProfile( out bool canceled )
        {
            // Returns false with canceled still false on every validation failure. Canceled
            // becomes true only when the file dialog or the name prompt is dismissed.
            canceled = false;
            if( SelectedDeviceForCustomProfile == null )
                return false;
            RecodeDevice currentDevice = JobStack.JobManager.GetDeviceByName( SelectedDeviceForCustomProfile.Name );
            if( currentDevice == null )
                return false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = StringLoader.Load( "idsXmlFileExtension" );
            if( openFileDialog.ShowDialog() == true )
            {
                XmlDoc xdoc = new XmlDoc( openFileDialog.FileName );
                // The root element must be RecodeBaseProfileUser, which matches what
                // ExportCustomProfile writes.
                if( xdoc == null || !xdoc.IsLoaded || xdoc.Xml.Name != "RecodeBaseProfileUser" )
                    return false;

                // The profile is read from the BaseProfile element under BaseProfiles. A file
                // without that path fails the import.
                XElement elementProfile = xdoc.GetElement( @"BaseProfiles/BaseProfile" );
                if( elementProfile == null )
                    return false;

                RecodeBaseProfile importProfile = new RecodeBaseProfile( elementProfile );
                // An imported profile needs a ParentGUID, because its media type and validity are
                // taken from the parent profile.
                if( importProfile == null || string.IsNullOrEmpty( importProfile.ParentGUID ) )
                    return false;//uups;

                // The parent profile must exist in the job manager. Otherwise the import fails.
                RecodeBaseProfile origProfileFromImport = JobStack.JobManager.GetProfileByGUID( importProfile.ParentGUID );
                if( origProfileFromImport == null )
                    return false;

                // The target type is DVD when the parent supports DVD and Vcd otherwise. For
                // example, a parent with {DVD, Vcd} gives DVD, and a parent with {Vcd} alone gives
                // Vcd.
                MediaSourceType targetType = MediaSourceType.Vcd;
                if( origProfileFromImport.SupportedMediaTypes.Contains( MediaSourceType.DVD ) )
                    targetType = MediaSourceType.DVD;

                string profileName = importProfile.ProfileName;

                // EnterProfileName can change both the name and the device through its ref
                // parameters. A false result is treated as the user cancelling.
                if( !DeviceHelper.EnterProfileName( targetType, ref profileName, ref currentDevice, false ) )//check for existent profile!
                {
                    canceled = true;
                    return false;
                }

                {
                    // Success depends only on whether GetNewProfile returns a profile for the
                    // entered name and device.
                    RecodeBaseProfile newProfile = JobStack.JobManager.GetNewProfile( profileName, importProfile, currentDevice );
                    return newProfile != null;
                }
            }
            else
                canceled = true;
            return false;
        }

        private void CustomProfileCopyToDevice()
        {
            // Runs only with a selected custom profile. The copy dialog receives the job manager
            // and the selected profile, and it is owned by the main window.
            if( SelectedCustomProfile != null )
            {
                CopyCustomProfileDlg dlgCopy = new CopyCustomProfileDlg();
                dlgCopy.JobManager = JobStack.JobManager;
                dlgCopy.CustomProfile = SelectedCustomProfile.Profile;
                dlgCopy.Owner = Application.Current.MainWindow;

                if( dlgCopy.ShowDialog() == true )
                {
                    // If the name chosen in the copy dialog is unique, the profile is created on
                    // the chosen device, profiles are saved, the flag is set and the list is
                    // reloaded.
                    if( JobStack.JobManager.IsUniqueProfileName( dlgCopy.NewProfileName ) )
                    {
                        if( JobStack.JobManager.GetNewProfile( dlgCopy.NewProfileName, SelectedCustomProfile.Profile, dlgCopy.SelectedDevice ) != null )
                        {
                            JobStack.JobManager.SaveProfiles();

                            // Marks profiles and devices as changed, so ApplyPermanentChanges will
                            // refresh the job presenter.
                            _profileAndDeviceDirty = true;
                            //just to be sure if something failed but adds a dummy
                            SetCustomProfiles();
                        }
                    }
                    else
                    {
                        // A duplicate name first shows a message. The user is then prompted again,
                        // starting from the rejected name and the chosen device.
                        RecodeMessageBox.ShowLocalized( "idsDlgMessageEnterUniqueProfileName", "idsDlgCaptionProfileAlreadyExists" );
                        RecodeDevice currentRecodeDevice = dlgCopy.SelectedDevice;
                        // The media type comes from the selected profile's parent. A missing
                        // parent ends the copy silently after the message.
                        RecodeBaseProfile originProfile = JobStack.JobManager.GetProfileByGUID( SelectedCustomProfile.Profile.ParentGUID );
                        if( originProfile == null )
                            return;

                        MediaSourceType targetType = MediaSourceType.Vcd;
                        if( originProfile.SupportedMediaTypes.Contains( MediaSourceType.DVD ) )
                            targetType = MediaSourceType.DVD;

                        string originalProfileName = dlgCopy.NewProfileName;

                        // EnterProfileName can change the name and the device. A false result ends
                        // the copy without creating anything.
                        if( !DeviceHelper.EnterProfileName( targetType, ref originalProfileName, ref currentRecodeDevice, true ) )
                            return;

                        if( JobStack.JobManager.GetNewProfile( originalProfileName, SelectedCustomProfile.Profile, currentRecodeDevice ) != null )
                        {
                            JobStack.JobManager.SaveProfiles();

                            _profileAndDeviceDirty = true;
                            //just to be sure if something failed but adds a dummy
                            SetCustomProfiles();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Like the other command fields, this is created lazily by its property getter and then
        /// reused.
        /// </summary>
        private RelayCommand _addAudioLanguageCommand;

        public ICommand AddAudioLanguageCommand
        {
            get { return _addAudioLanguageCommand ?? (_addAudioLanguageCommand = new RelayCommand( a => AddAudioLanguage() )); }
        }

        private RelayCommand _addSubTitleLanguageCommand;

        public ICommand AddSubTitleLanguageCommand
        {
            get { return _addSubTitleLanguageCommand ?? (_addSubTitleLanguageCommand = new RelayCommand( a => AddSubtitleLanguage() )); }
        }

        private RelayCommand _customProfileCopyToDeviceCommand;

        public ICommand CustomProfileCopyToDeviceCommand
        {
            // CanExecute follows SelectedCustomProfile. The SelectedCustomProfile setter raises
            // CanExecuteChanged so that the button state updates.
            get { return _customProfileCopyToDeviceCommand ?? (_customProfileCopyToDeviceCommand = new RelayCommand( a => CustomProfileCopyToDevice(), a => SelectedCustomProfile != null )); }
        }

        private RelayCommand _customProfileExportCommand;

        public ICommand CustomProfileExportCommand
        {
            // Export is enabled only while a custom profile is selected, and it is refreshed from
            // the SelectedCustomProfile setter.
            get { return _customProfileExportCommand ?? (_customProfileExportCommand = new RelayCommand( a => ExportCustomProfile(), a => SelectedCustomProfile != null )); }
        }


        private RelayCommand _createCustomProfileCommand;

        public ICommand CreateCustomProfileCommand
        {
            // Has no predicate. CreateCustomProfile itself returns early when no device is
            // selected.
            get { return _createCustomProfileCommand ?? (_createCustomProfileCommand = new RelayCommand( a => CreateCustomProfile() )); }
        }

        private RelayCommand _customProfileImportCommand;

        public ICommand CustomProfileImportCommand
        {
            // Has no predicate. DoImportCustomProfile reports a missing device as a failed import.
            get { return _customProfileImportCommand ?? (_customProfileImportCommand = new RelayCommand( a => ImportCustomProfile() )); }
        }
        #endregion

        private void SetCustomProfiles()
        {
            // Rebuilds the list from scratch. It runs each time the selected device changes and
            // after any profile is created, imported or copied.
            CustomProfiles.Clear();
            if( SelectedDeviceForCustomProfile != null )
            {
                // The full device is matched by name, because MiniRecodeDevice holds only copied
                // name fields.
                RecodeDevice device = AllDevices.FirstOrDefault(_=>_.Name == SelectedDeviceForCustomProfile.Name);
                foreach( RecodeBaseProfile baseProfile in device.BaseProfiles )
                {
                    // Only user-defined profiles are listed. Each one is wrapped in a list item
                    // whose delete button is routed to CustomProfileListStateChanged.
                    if( baseProfile.IsUserDefined )
                    {
                        ProfileListItemWithDeleteButton newCustomProfile = new ProfileListItemWithDeleteButton();
                        newCustomProfile.Profile = baseProfile;
                        CustomProfiles.Add( newCustomProfile );
                        newCustomProfile.DeleteSelectedItemEvent += CustomProfileListStateChanged;
                        // A count of 1 right after an add means this was the first profile, so the
                        // first user-defined profile becomes the selection.
                        if( CustomProfiles.Count == 1 )
                            SelectedCustomProfile = newCustomProfile;
                    }
                }
            }
        }
        public void ResetOptions()
        {
            // Replaces the global options with a new RecodeOptions at once, instead of changing
            // only the copy. InitOptions then reloads the copy from it.
            Locator.Options = new RecodeOptions();
            //Apply Custom Profiles in new Options
            _profileAndDeviceDirty = true;
            InitOptions();
        }

        private void InitOptions()
        {
            // This is the working copy. Edits reach Locator.Options only when SaveOptions copies
            // them back.
            Options = new RecodeOptions();
            Options.CopyFrom( Locator.Options );
            DefaultTempPath = Locator.Options.Pathes.TempPath;
            WarningMessageItems = new ObservableCollection<CheckboxTreeItemBase>();
            // The root item has no setter. Each WarningMessageItem gets a resource key, the
            // current flag and a setter lambda that writes into Options.Warnings. SaveOptions
            // calls Save on every item to apply the values.
            CheckboxTreeItemBase parent = new CheckboxTreeItemBase( "idsWarningMessagesTitle", null );
            WarningMessageItems.Add( parent );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfJobDeleted",
                Options.Warnings.QuietDeleteJob, ( bool v ) => { Options.Warnings.QuietDeleteJob = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfJobStopped", Options.Warnings.QuietStopJob,
                ( bool v ) => { Options.Warnings.QuietStopJob = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfJobInQueueWillBeRemoved", Options.Warnings.QuietRemoveJobInQueue,
                ( bool v ) => { Options.Warnings.QuietRemoveJobInQueue = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfNotFinishedJobWillBeRemoved", Options.Warnings.QuietRemoveJobInProgress,
                ( bool v ) => { Options.Warnings.QuietRemoveJobInProgress = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfJobCreationCancelled", Options.Warnings.QuietDiscardJob,
                ( bool v ) => { Options.Warnings.QuietDiscardJob = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfJobListCleared", Options.Warnings.QuietClearJobList,
                ( bool v ) => { Options.Warnings.QuietClearJobList = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfProfileChanged", Options.Warnings.QuietApplyProfileChange,
                ( bool v ) => { Options.Warnings.QuietApplyProfileChange = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfExtraStreamsRemoved", Options.Warnings.QuietRemoveExtraStreams,
                ( bool v ) => { Options.Warnings.QuietRemoveExtraStreams = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsWarnIfIncompatibleSettings", Options.Warnings.QuietIncompatibleSettings,
                ( bool v ) => { Options.Warnings.QuietIncompatibleSettings = v; }, parent ) );
            WarningMessageItems.Add( new WarningMessageItem( "idsShowProductAdvertisement", Options.Warnings.DoNotShowProductAdvertisement,
                ( bool v ) => { Options.Warnings.DoNotShowProductAdvertisement = v; }, parent ) );

            //devices and profiles
            //remove all existent devices and remove all profiles
            //this may change the selection too!!
            AvailableDevices.Clear();
            // Builds a MiniRecodeDevice copy of each job manager device. A copy is used so that
            // two-way binding in the dialog cannot change the model's devices.
            foreach( RecodeDevice device in JobStack.JobManager.AllDevices )
            {
                // The device with this fixed GUID is skipped and never appears in the list.
                if(device.GUID=="E4A3F917-BF93-4E05-B411-ED529835FB39")
                    continue;

                //copy from model entity, it is important to make a copy cause of two way binding
                //don't remove the selection from global for undoing the changes
                MiniRecodeDevice item=new MiniRecodeDevice();
                item.Name = device.Name;
                item.LocalizedName = device.LocalizedName;
                item.UserCreatedDevice = device.IsUserDefined;
                
                AvailableDevices.Add( item );
            }

            //selection has to be setup after the device list is setup
            //otherwise the combo box will have no item and the selection result lost
            if(!string.IsNullOrEmpty(Options.DevicesAndProfilesOptions.SelectedDevice))
            {
                // Every device whose name matches the saved name is assigned as the selection, and
                // each assignment rebuilds CustomProfiles. With no match, the selection keeps its
                // previous value.
                foreach( MiniRecodeDevice device in AvailableDevices )
                {
                    if( device.Name == Options.DevicesAndProfilesOptions.SelectedDevice )
                        SelectedDeviceForCustomProfile = device;
                }
            }
            else
                SelectedDeviceForCustomProfile=AvailableDevices[0];

            // Rebuilds the profile list once more, so it is current even when no selection was
            // assigned above.
            SetCustomProfiles();

            // When the mask has no bit inside MaxAffinityMask, one bit is ORed in per logical
            // processor. For example, 4 processors OR in bits 0..3, which is binary 1111, or 15.
            if( ( Options.PerformanceOptions.ProcessorAffinityMask & RecodeOptionsPerformance.MaxAffinityMask ) == 0 )// not for us 
            {// reset to default when affinity mask is invalid
                for( int i = 0; i < Environment.ProcessorCount; ++i )
                {
                    // The shift is done on long, so processors from index 32 upward get their own
                    // bit. An int shift count wraps at 32.
                    long nextBit = (long)1 << i;
                    Options.PerformanceOptions.ProcessorAffinityMask |= nextBit;
                }
            }
            // Falls back to MaxAffinityMask if the mask is still zero after the step above.
            if( Options.PerformanceOptions.ProcessorAffinityMask == 0 ) // Needs to be set to default value
            {
                Options.PerformanceOptions.ProcessorAffinityMask = RecodeOptionsPerformance.MaxAffinityMask;
            }

            // Creates one ProcessorInfo per logical processor, ticked when its bit is in the mask.
            // For example, mask 5 (binary 101) ticks CPU 0 and CPU 2 but not CPU 1. A
            // value-changed listener on IsEnabled feeds each toggle back into the mask.
            Processors.Clear();
            for( int i = 0; i < Environment.ProcessorCount; ++i )
            {
                ProcessorInfo info = new ProcessorInfo { Name = "CPU " + i, Index = i };
                info.IsEnabled = ( ( (long)1 << i ) & Options.PerformanceOptions.ProcessorAffinityMask ) != 0 ? true : false;
                DependencyPropertyDescriptor.FromProperty( ProcessorInfo.IsEnabledProperty, typeof( OptionsDialogVM ) ).AddValueChanged( info, OnAllProcessorsStateChanged );

                Processors.Add( info );
            }

            //this case it is different cause of two way binding/undo
            ReportAllPropertiesChanged();
        }

        /// <summary>
        /// A flat list with the root item first and every warning item after it. SaveOptions
        /// iterates all of them.
        /// </summary>
        public ObservableCollection<CheckboxTreeItemBase> WarningMessageItems { get; private set; }

        /// <summary>
        /// Profile and device changes are already applied in the job manager, so this only
        /// refreshes the job presenter. The flag is cleared first, so the refresh happens once per
        /// batch of changes.
        /// </summary>
        public void ApplyPermanentChanges()
        {
            if( _profileAndDeviceDirty )
            {
                _profileAndDeviceDirty = false;
                Locator.Instance.MasterVM.RefreshJobPresenter();
            }
        }

        public void SaveOptions()
        {
            // The temp path is written only when it differs, although the DefaultTempPath setter
            // already mirrors every non-empty value into Options.
            if( DefaultTempPath.CompareTo( Options.Pathes.TempPath ) != 0 )
            {
                Options.Pathes.TempPath = DefaultTempPath;
            }
            //apply checkbox to options
            foreach( CheckboxTreeItemBase ctvi in WarningMessageItems )
            {
                // Each item's Save applies its checkbox state through the setter lambda given in
                // InitOptions.
                ctvi.Save();
            }
            if(SelectedDeviceForCustomProfile!=null)
                Options.DevicesAndProfilesOptions.SelectedDevice = SelectedDeviceForCustomProfile.Name;

            // Stores the open page, which the constructor later restores as CurrentPage.
            Options.Misc.DefOptionsPage = CurrentPage;
            // The copy into Locator.Options must come before Locator.Options.Save, so that the
            // saved options contain the edits.
            Locator.Options.CopyFrom( Options );
            Locator.Options.Save();
            RecodeOptionsPerformance.ApplyCPUPerformanceValues();
        }

        private void OnAllProcessorsStateChanged( object sender, System.EventArgs e )
        {
            // Keeps the affinity mask in step with a processor checkbox. A tick ORs in the
            // processor's bit, and an untick removes it.
            if( sender is ProcessorInfo )
            {
                ProcessorInfo changedInfo = sender as ProcessorInfo;
                if( changedInfo.IsEnabled )
                {
                    Options.PerformanceOptions.ProcessorAffinityMask |= ( (long)1 << changedInfo.Index );
                }
                else
                {
                    // XOR flips this processor's bit, which was set while its box was ticked, so
                    // the bit is cleared.
                    Options.PerformanceOptions.ProcessorAffinityMask ^= ( (long)1 << changedInfo.Index );
                }

                // At least one processor must stay enabled. If unticking leaves the mask at zero,
                // the box and its bit are restored. For example, mask binary 0010 with CPU 1
                // unticked becomes 0, so CPU 1 is ticked again and the mask returns to 0010. The
                // re-tick fires this handler again, which ORs in the same bit and leaves the mask
                // unchanged.
                if( Options.PerformanceOptions.ProcessorAffinityMask == 0 )
                {
                    changedInfo.IsEnabled = true;
                    Options.PerformanceOptions.ProcessorAffinityMask |= ( (long)1 << changedInfo.Index );
                }
            }
            // The AllProcessors getter depends on every box, so it is re-announced after any
            // change.
            ReportPropertyChanged( "AllProcessors" );
        }

        void AudioLangListStateChanged( object sender, EventArgs e )
        {
            // Removes the clicked item from the audio list in the options copy. The sender should
            // be in the current list, because IndexOf returns -1 otherwise and RemoveAt rejects -1
            // with an exception.
            if( sender is StringListItemWithDeleteButton )
            {
                StringListItemWithDeleteButton changedItem = sender as StringListItemWithDeleteButton;

                if( changedItem != null )
                    Options.OutputOptions.ListOfPreselectedLanguagesForAudio.RemoveAt( Options.OutputOptions.ListOfPreselectedLanguagesForAudio.IndexOf( changedItem ) );
            }
        }

        void SubtitleLangListStateChanged( object sender, EventArgs e )
        {
            // Removes the clicked item from the subtitle list in the options copy. As with audio,
            // the sender must be an item of the current list.
            if( sender is StringListItemWithDeleteButton )
            {
                StringListItemWithDeleteButton changedItem = sender as StringListItemWithDeleteButton;

                if( changedItem != null )
                    Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle.RemoveAt( Options.OutputOptions.ListOfPreselectedLanguagesForSubtitle.IndexOf( changedItem ) );
            }
        }

        void CustomProfileListStateChanged( object sender, EventArgs e )
        {
            // Nothing happens when no custom profile is selected, even though the event came from
            // a specific list item.
            if( SelectedCustomProfile == null )
                return;
            if( sender is ProfileListItemWithDeleteButton )
            {
                ProfileListItemWithDeleteButton changedItem = sender as ProfileListItemWithDeleteButton;

                if( changedItem != null )
                {
                    // A profile used by a job is not deleted. A message naming the profile is
                    // shown instead.
                    if( JobStack.IsProfileInUse( changedItem.Profile ) )
                    {
                        RecodeMessageBox.Show(
                            string.Format(StringLoader.Load( "idsDlgDeleteCustomProfileOrDeviceInUse" ),changedItem.Profile.ProfileName),
                            StringLoader.Load("idsDlgDeleteCustomProfileInUseCaption"));
                        return;
                    }
                    string msg
                        =
                        string.Format( StringLoader.Load( "idsDlgDeleteCustomProfileContent" ),
                            changedItem.Profile.ProfileName );

                    // Deletion runs only when the OK/Cancel box returns true. The profile is
                    // deleted in the job manager straight away, so cancelling the options dialog
                    // does not bring it back.
                    if( RecodeMessageBox.ShowOkCancel( msg, StringLoader.Load("idsDlgDeleteCustomProfileTitle"), PredefinedButtonId.Cancel ) )
                    {
                        JobStack.JobManager.DeleteProfile( changedItem.Profile );
                        CustomProfiles.RemoveAt( CustomProfiles.IndexOf( changedItem ) );
                        _profileAndDeviceDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// The options dialog window, set by the constructor. It owns and positions the custom
        /// profile edit dialog.
        /// </summary>
        private Window _dialog;
        private OptionsPage _currentPage;

        /// <summary>
        /// Set from Misc.DefOptionsPage in the constructor and written back in SaveOptions, so the
        /// dialog reopens on the last page shown.
        /// </summary>
        public OptionsPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                ReportPropertyChanged( "CurrentPage" );
            }
        }

        public string LaunchWithMediaBrowser
        {
            // Returns the formatted launch label only when IsInstalledMediaBrowser is true, and
            // null otherwise.
            get
            {
                if( IsInstalledMediaBrowser )
                    return String.Format( StringLoader.Load( "idsLaunchWithMediaBrowser" ), StringLoader.Load( "idsMediaBrowserSubTitle" ) );
                else
                    return null;
            }
        }

        /// <summary>
        /// Registered as a dependency property with a default of false. The constructor sets it.
        /// </summary>
        public static readonly DependencyProperty IsInstalledMediaBrowserProperty =
            DependencyProperty.Register( "IsInstalledMediaBrowser", typeof( bool ),
                typeof( OptionsDialogVM ), new UIPropertyMetadata( false ) );

        public bool IsInstalledMediaBrowser
        {
            get { return (bool)GetValue( IsInstalledMediaBrowserProperty ); }
            set { SetValue( IsInstalledMediaBrowserProperty, value ); }
        }

        public OptionsDialogVM( Window dialog )
        {
            _dialog = dialog;
            // The flag is true when the path helper returns a non-empty path.
            IsInstalledMediaBrowser = !string.IsNullOrEmpty(Utils.GetEllemexKwikMediaFullPath());
            if( IsInstalledMediaBrowser )
                ReportPropertyChanged( "LaunchWithMediaBrowser" );
            CurrentPage = Locator.Options.Misc.DefOptionsPage;
            // The collections must exist before InitOptions runs, because it clears and fills
            // AvailableDevices, CustomProfiles and Processors.
            AvailableDevices = new ObservableCollection<MiniRecodeDevice>();
            CustomProfiles = new ObservableCollection<ProfileListItemWithDeleteButton>();
            Processors = new ObservableCollection<ProcessorInfo>();
            InitOptions();
            // Reset is false here because the language items have not had handlers attached yet.
            RegisterAudioListeItems( false );
            RegisterSubtitleLanguageListeItems( false );
        }

        #region wideLang
        public bool AllProcessors
        {
            // True when no processor has IsEnabled other than true, which includes an empty list.
            // Setting true ticks every processor, and each tick ORs its bit into the mask through
            // OnAllProcessorsStateChanged. Setting false does nothing.
            get { return !( from p in Processors where p.IsEnabled != true select p ).Any(); }
            set
            {
                if( value && Processors != null )
                {
                    foreach( ProcessorInfo info in Processors )
                    {
                        info.IsEnabled = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The working copy that every binding and edit in this dialog targets until SaveOptions
        /// runs.
        /// </summary>
        public RecodeOptions Options { get; set; }

        private MiniRecodeDevice _recodeDev;
        private ProfileListItemWithDeleteButton _selectedCustomProfile;
        /// <summary>
        /// Set by profile create, copy, delete and reset, and consumed by ApplyPermanentChanges.
        /// </summary>
        private bool _profileAndDeviceDirty;
        public MiniRecodeDevice SelectedDeviceForCustomProfile
        {
            get { return _recodeDev; }
            set
            {
                // Each assignment rebuilds CustomProfiles for the new device through
                // SetCustomProfiles. No property-changed notification is raised here.
                _recodeDev = value;
                //update displayed profiles to the new selected device
                SetCustomProfiles();
            }
        }

        public ProfileListItemWithDeleteButton SelectedCustomProfile
        {
            get
            {
                return _selectedCustomProfile;
            }
            set
            {
                // Besides notifying the binding, this refreshes CanExecute on the copy and export
                // commands. Those commands are null-checked because they are created only on their
                // first read.
                _selectedCustomProfile = value;
                ReportPropertyChanged( "SelectedCustomProfile" );
                if(_customProfileCopyToDeviceCommand!=null)
                    _customProfileCopyToDeviceCommand.RaiseCanExecuteChanged();
                if(_customProfileExportCommand!=null)
                    _customProfileExportCommand.RaiseCanExecuteChanged();
            }
        }

        public string NewDeviceName { get; set; }
        public string SelectedDeviceForProfileCopyTo { get; set;}
        
        /// <summary>
        /// The change callback restores the old value whenever the new value is null or empty. For
        /// example, if the path was C:\Temp and the user clears the text, the empty value arrives,
        /// and the callback assigns C:\Temp back through the setter. This covers bindings, which
        /// call SetValue directly and bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty DefaultTempPathProperty =
            DependencyProperty.Register( "DefaultTempPath", typeof( string ), typeof( OptionsDialogVM ),
                new FrameworkPropertyMetadata(
                    (a,b) => {
                        //if this value has been refused reset the value to the last valid setting value
                        OptionsDialogVM vm  = a as OptionsDialogVM;
                        if(string.IsNullOrEmpty(b.NewValue as string))
                            vm.DefaultTempPath = b.OldValue as string;
                    }
            ));
        /// <summary>
        /// The setter ignores null and empty values. Any other value is stored in the dependency
        /// property and mirrored into Options.Pathes.TempPath.
        /// </summary>
        public string DefaultTempPath
        {
            get
            {
                return (string) GetValue( DefaultTempPathProperty );
            }
            set
            {
                //sometimes it is undefined reset this, so the textbox is going to change again
                if(!string.IsNullOrEmpty(value)) //only violate one way binding , if value has been changed
                {
                    SetValue( DefaultTempPathProperty, value );
                    Options.Pathes.TempPath = value;
                }
            }
                
        }
        /// <summary>
        /// The live device collection of the job manager, not a copy. SetCustomProfiles reads the
        /// full device and its profiles from it.
        /// </summary>
        public ObservableCollection<RecodeDevice> AllDevices
        {
            get
            {
                return JobStack.JobManager.AllDevices;
            }
        }

        /// <summary>
        /// Holds the MiniRecodeDevice copies built in InitOptions, which the device selection binds
        /// to.
        /// </summary>
        public static readonly DependencyProperty AvailableDevicesProperty =
            DependencyProperty.Register( "AvailableDevices", typeof( ObservableCollection<MiniRecodeDevice> ), typeof( OptionsDialogVM ));
        public ObservableCollection<MiniRecodeDevice> AvailableDevices
        {
            get
            {
                return (ObservableCollection<MiniRecodeDevice>)GetValue(AvailableDevicesProperty);
            }
            set
            {
                SetValue( AvailableDevicesProperty, value );
            }
        }

        /// <summary>
        /// Holds the list items of the selected device's user-defined profiles, rebuilt by
        /// SetCustomProfiles.
        /// </summary>
        public static readonly DependencyProperty CustomProfilesProperty =
            DependencyProperty.Register( "CustomProfiles", typeof( ObservableCollection<ProfileListItemWithDeleteButton> ), typeof( OptionsDialogVM ) );
        public ObservableCollection<ProfileListItemWithDeleteButton> CustomProfiles
        {
            get
            {
                return (ObservableCollection<ProfileListItemWithDeleteButton>)GetValue(CustomProfilesProperty);
            }
            set
            {
                SetValue( CustomProfilesProperty, value );
            }
        }
        /// <summary>
        /// Holds one entry per logical processor. It is rebuilt in InitOptions from the affinity
        /// mask.
        /// </summary>
        public ObservableCollection<ProcessorInfo> Processors { get; set; }
    }
}
