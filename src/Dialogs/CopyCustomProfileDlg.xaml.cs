/*
 * Dialog for copying a custom profile to another device under a new name. The caller sets
 * JobManager and CustomProfile before showing it, then reads SelectedDevice, NewProfileName and
 * DialogResult afterwards. DialogResult becomes true only through OK.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Dialogs
{
	/// <summary>
	/// Interaction logic for CopyCustomProfileDlg.xaml
	/// </summary>
	public partial class CopyCustomProfileDlg
	{
		private RecodeDevice _selectedDevice;
		private RecodeBaseProfile _customProfile;
		private string _newProfileName;

		public CopyCustomProfileDlg()
		{
			InitializeComponent();
			// DataContext is assigned on Loaded, so bindings see JobManager and CustomProfile
			// values that were set after construction but before showing.
			Loaded += (s, e) => DataContext = this;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{    
			this.DialogResult = true;
			Close();
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public string NewProfileName
		{
			get { return _newProfileName; }
			set { _newProfileName = value; }
		}

		public RecodeBaseProfile CustomProfile
		{
			get { return _customProfile; }
			set
			{
				_customProfile = value;
				// Seeds the editable name with the source profile's name; value must not be null.
				NewProfileName = _customProfile.ProfileName;
			}
		}

		public ObservableCollection<RecodeDevice> AllDevices
		{
			get
			{
				// Builds a new collection on every read, leaving out the device whose GUID equals
				// this fixed value; JobManager must be set before the binding reads it.
				return new ObservableCollection<RecodeDevice>(JobManager.AllDevices.Where<RecodeDevice>((i) => i.GUID != "E4A3F917-BF93-4E05-B411-ED529835FB39"));
			}
		}

		public RecodeDevice SelectedDevice
		{
			get { return _selectedDevice; }
			set
			{
				_selectedDevice = value;		
				// OK stays disabled until a device is chosen, and is disabled again if the
				// selection becomes null.
				OKButton.IsEnabled = _selectedDevice != null;
			}
		}

		public RecodeJobManager JobManager { private get; set; }
	}
}
