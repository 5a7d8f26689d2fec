/*
 * Builds a selectable profile tree for each device and reports the chosen profile to the job list
 * view model. ProfilesSelectorControl wraps every DevicePresenter in Devices in a
 * DevicePresenterWrapper, which turns the device's profiles into ProfilePresenterWrapper items: an
 * optional recently used section, then header nodes built by splitting each profile's MenuItemPath
 * on "->", with profile leaves under them. Running a leaf's SelectCommand records the profile as
 * recent, then calls the wrapper, which rebuilds its tree when recent profiles are enabled and
 * passes the profile to the control's HandleProfileSelected. Replacing Devices rebuilds all
 * wrappers and detaches the old ones from their device's PropertyChanged. Button size is
 * recomputed on refresh and on resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Controls
{
  public partial class ProfilesSelectorControl : UserControl
  {
    /// <summary>
    /// Signature shared by the leaf's event, the wrapper's Handler and the control's
    /// HandleProfileSelected, along which a chosen profile travels.
    /// </summary>
    public delegate void ProfileSelectedHandler(ProfilePresenter profile);
    public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register("ButtonWidth", typeof(double), typeof(ProfilesSelectorControl));
    public static readonly DependencyProperty ButtonHeightProperty = DependencyProperty.Register("ButtonHeight", typeof(double), typeof(ProfilesSelectorControl));
    /// <summary>
    /// The callback runs only when the Devices collection instance is replaced; items added to or
    /// removed from the same ObservableCollection do not trigger Refresh.
    /// </summary>
    public static readonly DependencyProperty DevicesProperty = DependencyProperty.Register(
      "Devices", typeof(ObservableCollection<DevicePresenter>), typeof(ProfilesSelectorControl), new UIPropertyMetadata(null,
      (e, d) => { if (e is ProfilesSelectorControl) { ((ProfilesSelectorControl)e).Refresh(); } }));
    /// <summary>
    /// Holds the wrappers built from Devices; it is replaced as a whole on each refresh rather than
    /// edited in place.
    /// </summary>
    private static readonly DependencyProperty DevicesListProperty = DependencyProperty.Register(
      "DevicesList", typeof(ObservableCollection<DevicePresenterWrapper>), typeof(ProfilesSelectorControl));
    /// <summary>
    /// Margin on each side of a button, so every button takes 2 * 2 = 4 units of width beyond its
    /// own size.
    /// </summary>
    private const int buttonMargin = 2;

    /// <summary>
    /// Gets and sets the width of the button.
    /// </summary>
    public double ButtonWidth
    {
      get { return (double)GetValue(ButtonWidthProperty); }
      set { SetValue(ButtonWidthProperty, value); }
    }

    /// <summary>
    /// Gets and sets the height of the button.
    /// </summary>
    public double ButtonHeight
    {
      get { return (double)GetValue(ButtonHeightProperty); }
      set { SetValue(ButtonHeightProperty, value); }
    }

    /// <summary>
    /// Gets and sets the collection of presenters.
    /// </summary>
    public ObservableCollection<DevicePresenter> Devices
    {
      get { return (ObservableCollection<DevicePresenter>)GetValue(DevicesProperty); }
      set { SetValue(DevicesProperty, value); }
    }

    /// <summary>
    /// Gets and sets the collection of presenters.
    /// </summary>
    private ObservableCollection<DevicePresenterWrapper> DevicesList
    {
      get { return (ObservableCollection<DevicePresenterWrapper>)GetValue(DevicesListProperty); }
      set { SetValue(DevicesListProperty, value); }
    }

    /// <summary>
    /// Initializes the instance of class <see cref="ProfilesSelectorControl" />.
    /// </summary>
    public ProfilesSelectorControl()
    {
      InitializeComponent();
    }

    public void Refresh()
    {
      RefreshInternal();
    }

    /// <summary>
    /// The new wrappers are built and assigned before the old ones are detached. Any exception
    /// triggers one retry with tryAgain false, and a second failure is swallowed. A null Devices
    /// makes Select throw, so both attempts fail silently and DevicesList stays as it was.
    /// </summary>
    private void RefreshInternal(bool tryAgain = true)
    {
      try
      {
        ObservableCollection<DevicePresenterWrapper> oldList = DevicesList;
        DevicesList = new ObservableCollection<DevicePresenterWrapper>(Devices.Select(i => new DevicePresenterWrapper(i, HandleProfileSelected)));
        if (oldList != null)
        {
          foreach (DevicePresenterWrapper oldWrapper in oldList)
          {
            oldWrapper.Detach();
          }
        }

        // Uses ActualWidth and ActualHeight, which are 0 before the first layout pass;
        // HandleSizeChanged later recomputes the size with real dimensions.
        CalculateButtonSize();
      }
      catch (Exception)
      {
        if (tryAgain)
        {
          RefreshInternal(false);
        }
      }
    }

    /// <summary>
    /// Does nothing when profile is null, when DataContext is not a JobListVMBase, or when no
    /// device in AllDevices contains the profile; otherwise the first matching device is used.
    /// </summary>
    public void HandleProfileSelected(ProfilePresenter profile)
    {
      if (profile != null)
      {
        JobListVMBase viewModel = DataContext as JobListVMBase;
        if (viewModel != null)
        {
          DevicePresenter device = viewModel.AllDevices.Where(i => i.Profiles.Contains(profile)).FirstOrDefault();
          if (device != null)
          {
            if (viewModel.CurrentDevice != null)
            {
              viewModel.CurrentDevice.IsSelected = false;
            }
            viewModel.CurrentDevice = device;
            // The flag is set before CurrentProfile so that it already holds true when
            // CurrentProfile is assigned; the previous device was deselected before CurrentDevice
            // was replaced.
            viewModel.IsChangeBySelectProfile = true;
            viewModel.CurrentProfile = profile;
          }
        }
      }
    }

    private void CalculateButtonSize()
    {
      CalculateButtonSize(new Size(ActualWidth, ActualHeight));
    }

    private void CalculateButtonSize(Size availableSpace)
    {
      // With no devices the sizes are left unchanged. Taking the minimum with a 6-button layout
      // keeps a few devices from getting oversized buttons: width 500 with 3 devices gives
      // min((500-24)/7, (500-12)/4) = min(68, 122) = 68, while 10 devices give (500-40)/11 ≈ 41.8.
      if (Devices != null && Devices.Count > 0)
      {
        // Maximum amount of buttons
        ButtonWidth = Math.Min(CalculateButtonWidth(availableSpace, 6), CalculateButtonWidth(availableSpace, Devices.Count));
        // Buttons are kept square.
        ButtonHeight = ButtonWidth;
      }
    }

    /// <summary>
    /// Subtracts 4 units of margin per button and divides by buttonCount + 1, which leaves one
    /// button's width of slack; a width of 0 yields a negative result, e.g. -24/7 for 6 buttons.
    /// </summary>
    private double CalculateButtonWidth(Size availableSpace, int buttonCount)
    {
      return (availableSpace.Width - (buttonCount * 2 * buttonMargin))
        / (buttonCount + 1);
    }

    /// <summary>
    /// Sizes from e.NewSize instead of ActualWidth and ActualHeight.
    /// </summary>
    private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
    {
      CalculateButtonSize(e.NewSize);
    }

    /// <summary>
    /// Raises an IsSelected change on every wrapped device once the control is loaded, so that
    /// bindings read the current selection state again; nothing happens while DevicesList is null.
    /// </summary>
    private void HandleLoaded(object sender, RoutedEventArgs e)
    {
      if (DevicesList != null)
      {
        foreach (DevicePresenterWrapper device in DevicesList)
        {
          device.Device.ReportPropertyChanged("IsSelected");
        }
      }
    }
  }
  /// <summary>
  /// Wraps one device for the selector, owns its profile tree and rebuilds that tree whenever the
  /// device reports a change to "Profiles".
  /// </summary>
  public class DevicePresenterWrapper : NotifyPropertyBase
  {
    #region Properties
    /// <summary>
    /// Gets whether has new profiles.
    /// </summary>
    public bool HasNew { get; private set; }
    /// <summary>
    /// Gets and sets the handler called when a profile is selected.
    /// </summary>
    private ProfilesSelectorControl.ProfileSelectedHandler Handler { get; set; }
    /// <summary>
    /// Gets the profile items.
    /// </summary>
    public ObservableCollection<ProfilePresenterWrapper> Profiles { get; private set; }
    #endregion
    #region Fields

    /// <summary>
    /// Gets the device.
    /// </summary>
    public DevicePresenter Device { get; private set; }
    /// <summary>
    /// The delegate is kept in a field so that Detach can unsubscribe the same instance that the
    /// constructor attached.
    /// </summary>
    private System.ComponentModel.PropertyChangedEventHandler devicePropertyChangedHandler;
    #endregion
    #region Constructors

    /// <summary>
    /// Initializes the instance of class <see cref="DevicePresenterWrapper" />.
    /// </summary>
    public DevicePresenterWrapper(DevicePresenter device, ProfilesSelectorControl.ProfileSelectedHandler handler)
    {
      this.Handler = handler;
      this.Device = device;
      // Only the "Profiles" property name triggers a rebuild; every other notification from the
      // device is ignored.
      this.devicePropertyChangedHandler = delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "Profiles")
        {
          SetProfiles();
        }
      };
      // The subscription lasts until Detach, which RefreshInternal calls on wrappers that have
      // been replaced.
      this.Device.PropertyChanged += this.devicePropertyChangedHandler;

      SetProfiles();
    }

    /// <summary>
    /// Stops listening to changes of the device.
    /// </summary>
    internal void Detach()
    {
      this.Device.PropertyChanged -= this.devicePropertyChangedHandler;
    }
    #endregion
    #region Event Handlers

     /// <summary>
     /// Runs after SelectExecute has already added the profile to the recent list, so the rebuild
     /// includes it in the recently used section before the control handler is called.
     /// </summary>
     void HandleProfileSelected(ProfilePresenter profile)
    {
      if (Locator.Options.DevicesAndProfilesOptions.RecentProfiles.IsRecentProfilesEnabled)
      {
        SetProfiles();
      }
      // Handler is the delegate passed to the constructor, in this file the control's
      // HandleProfileSelected; a null handler would throw NullReferenceException here.
      this.Handler(profile);
    }
    #endregion
    #region Privates

    /// <summary>
    /// Builds a fresh Profiles collection each time and raises a single change notification at the
    /// end.
    /// </summary>
    void SetProfiles()
    {
      this.Profiles = new ObservableCollection<ProfilePresenterWrapper>();
      // The recent section appears only when recent profiles are enabled, the device has more
      // profiles than MaxRecentProfiles, and the recent list for this device name is not empty. It
      // consists of a recently used category, the matching profiles, and then an all category.
      if (Locator.Options.DevicesAndProfilesOptions.RecentProfiles.IsRecentProfilesEnabled &&
        Device.Profiles.Count > Locator.Options.DevicesAndProfilesOptions.RecentProfiles.MaxRecentProfiles &&
        Locator.Options.DevicesAndProfilesOptions.RecentProfiles.GetProfiles(Device.Name).Any())
      {
        Profiles.Add(new ProfilePresenterWrapper(StringLoader.Load("idsRecentlyUsed"), true, true));
        // Recent profiles are matched by Name against the stored list for the device and sorted by
        // Name; these leaves are separate wrapper instances from the ones added to the full tree
        // below.
        foreach (ProfilePresenter p in Device.Profiles.Where(i => Locator.Options.DevicesAndProfilesOptions.RecentProfiles.GetProfiles(Device.Name).Contains(i.Name)).OrderBy(i => i.Name))
        {
          Profiles.Add(new ProfilePresenterWrapper_Profile(Device, p, HandleProfileSelected));
        }
        Profiles.Add(new ProfilePresenterWrapper(StringLoader.Load("idsAll"), true, false));
      }
      // Flat list of every header created in this rebuild, looked up by full path, so headers that
      // share a path prefix share the same node.
      List<ProfilePresenterWrapper_Header> listSubMenuHeader = new List<ProfilePresenterWrapper_Header>();
      bool containsNew = false;
      // Leaves are ordered by DisplayName, which is the profile's Name.
      foreach (ProfilePresenterWrapper_Profile pp in Device.Profiles.Select(i => new ProfilePresenterWrapper_Profile(Device, i, HandleProfileSelected)).OrderBy(i => i.DisplayName))
      {
        string menuItemPath = string.Empty;
        bool hasNew = false;
        // A profile without ProfileInfo has an empty path, so it lands at the top level and does
        // not count as new.
        if ((pp != null) && (pp.Profile != null) && (pp.Profile.ProfileInfo != null))
        {
          menuItemPath = pp.Profile.ProfileInfo.MenuItemPath;
          hasNew = pp.Profile.ProfileInfo.IsNew;
        }
        ObservableCollection<ProfilePresenterWrapper> listCurrent = Profiles;
        // For example, "Video->HD" yields "Video", then "Video->HD": header Video is added to the
        // current list, HD is added under Video, and the leaf goes into HD. A later "video->HD"
        // reuses both headers because path matching ignores case.
        if (!string.IsNullOrEmpty(menuItemPath))
        {
          List<string> listSplitedPath = ProfilePresenterWrapper_Header.GetSubMenuItemName(menuItemPath);
          int splitedCount = listSplitedPath.Count;
          string tmpMenuItemPath = string.Empty;
          for (int i = 0; i < splitedCount; ++i)
          {
            string oneSubMenuName = listSplitedPath[i];
            tmpMenuItemPath = ProfilePresenterWrapper_Header.MergeMenuItemPath(tmpMenuItemPath, oneSubMenuName);
            int index = ProfilePresenterWrapper_Header.FindIndex(listSubMenuHeader, tmpMenuItemPath);
            var tmpHeader = (index >= 0) ? listSubMenuHeader[index] : new ProfilePresenterWrapper_Header(tmpMenuItemPath, oneSubMenuName);
            if (index < 0)
            {
              tmpHeader.Profiles = new ObservableCollection<ProfilePresenterWrapper>();
              listSubMenuHeader.Add(tmpHeader);
              listCurrent.Add(tmpHeader);
            }
            // A new profile marks every header along its path; within one rebuild the flag is
            // never reset to false.
            if (hasNew)
            {
              containsNew = true;
              tmpHeader.HasNew = hasNew;
            }
            listCurrent = tmpHeader.Profiles;
          }
        }
        // The leaf goes into the deepest header reached, or into the top-level list when the path
        // is empty.
        listCurrent.Add(pp);
      }
      // Top-level leaves are checked directly, and leaves nested under headers are covered by
      // containsNew.
      this.HasNew = Profiles.Any(i => (i is ProfilePresenterWrapper_Profile) && ((ProfilePresenterWrapper_Profile)i).Profile.ProfileInfo != null && ((ProfilePresenterWrapper_Profile)i).Profile.ProfileInfo.IsNew) || containsNew;
      ReportPropertyChanged("Profiles");
    }
    #endregion
  }
  /// <summary>
  /// Base item of the profile tree, holding a display name, category and recent flags, and an
  /// optional child list; it raises no change notifications.
  /// </summary>
  public class ProfilePresenterWrapper
  {
    #region Properties
    /// <summary>
    /// Gets whether the item is the recently used category.
    /// </summary>
    public bool IsRecent { get; private set; }
    /// <summary>
    /// Gets whether the item is category.
    /// </summary>
    public bool IsCategory { get; private set; }
    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName { get; private set; }
    /// <summary>
    /// Gets data of profiles.
    /// </summary>
    public ObservableCollection<ProfilePresenterWrapper> Profiles { get; set; }
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes the instance of class <see cref="ProfilePresenterWrapper" />.
    /// </summary>
    public ProfilePresenterWrapper(string displayName, bool isCategory = false, bool isRecent = false)
    {
      this.DisplayName = displayName;
      this.IsCategory = isCategory;
      this.IsRecent = isRecent;
    }
    #endregion
  }
  /// <summary>
  /// A tree node for one segment of a menu path, keyed by the full path up to and including that
  /// segment.
  /// </summary>
  public class ProfilePresenterWrapper_Header : ProfilePresenterWrapper
  {
    #region Constants
    /// <summary>
    /// Separator between levels of a MenuItemPath.
    /// </summary>
    public const string SpliteMenuItemHeader = "->";
    #endregion
    #region Fields
    bool _hasNew;
    string _menuItemPath = string.Empty;
    #endregion
    #region Properties
    public bool HasNew
    {
      get
      {
        return _hasNew;
      }
      set
      {
        _hasNew = value;
      }
    }
    public string MenuItemPath
    {
      get
      {
        return _menuItemPath;
      }
    }
    #endregion
    #region Constructors
    public ProfilePresenterWrapper_Header(string menuItemPath, string displayName, bool hasNew = false)
      : base(displayName)
    {
      _menuItemPath = menuItemPath;
      _hasNew = hasNew;
    }
    #endregion
    #region Public Functions
    /// <summary>
    /// The comparison uses the current culture and ignores case.
    /// </summary>
    public bool IsSamePath(string menuItemPath)
    {
      return (String.Compare(this.MenuItemPath, menuItemPath, StringComparison.CurrentCultureIgnoreCase) == 0);
    }
    #endregion
    #region static functions
    /// <summary>
    /// Searches from the end and returns -1 when the list is null or holds no header with an equal
    /// path.
    /// </summary>
    public static int FindIndex(List<ProfilePresenterWrapper_Header> listProfilePresenterWrapper_Header, string menuItemPath)
    {
      if (listProfilePresenterWrapper_Header != null)
      {
        for (int i = listProfilePresenterWrapper_Header.Count - 1; i >= 0; i--)
        {
          if (listProfilePresenterWrapper_Header[i].IsSamePath(menuItemPath))
          {
            return i;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Splits on "-&gt;" and drops empty or whitespace-only segments, but kept segments are not
    /// trimmed: "A-&gt; B" gives "A" and " B", so it builds a different path from "A-&gt;B".
    /// </summary>
    public static List<string> GetSubMenuItemName(string path)
    {
      List<string> listSubMenuName = new List<string>();
      if (!string.IsNullOrEmpty(path))
      {
        string[] subMenus = path.Split(new string[] { SpliteMenuItemHeader }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string subMenuName in subMenus)
        {
          if (subMenuName != null && !string.IsNullOrEmpty(subMenuName.Trim()))
          {
            listSubMenuName.Add(subMenuName);
          }
        }
      }
      return listSubMenuName;
    }

    /// <summary>
    /// Rebuilds a path one segment at a time: ("", "Video") gives "Video", and ("Video", "HD")
    /// gives "Video-&gt;HD".
    /// </summary>
    public static string MergeMenuItemPath(string parent, string child)
    {
      if (string.IsNullOrEmpty(parent))
      {
        return child;
      }
      return parent + SpliteMenuItemHeader + child;
    }
    #endregion
  }
  /// <summary>
  /// A leaf for one profile of one device, selected through SelectCommand.
  /// </summary>
  public class ProfilePresenterWrapper_Profile : ProfilePresenterWrapper
  {
    #region Fields
    /// <summary>
    /// Gets the select command
    /// </summary>
    public System.Windows.Input.ICommand SelectCommand
    {
      get
      {
        // The command is created on first access and the same instance is returned afterward.
        return _selectCommand ?? (_selectCommand = new RelayCommand(SelectExecute, CanSelectExecute));
      }
    }
    RelayCommand _selectCommand = null;
    /// <summary>
    /// Gets and sets the device name.
    /// </summary>
    string DeviceName { get; set; }
    /// <summary>
    /// Raised when the profile is selected.
    /// </summary>
    event ProfilesSelectorControl.ProfileSelectedHandler OnProfileSelected = delegate { };
    #endregion
    #region Properties
    /// <summary>
    /// Gets and sets the profile.
    /// </summary>
    public ProfilePresenter Profile { get; private set; }
    #endregion
    #region Constructors

    /// <summary>
    /// Initializes the instance of class <see cref="ProfilePresenterWrapper_Profile" />.
    /// </summary>
    public ProfilePresenterWrapper_Profile(DevicePresenter device, ProfilePresenter profile, ProfilesSelectorControl.ProfileSelectedHandler handler)
      : base(profile.Name)
    {
      // The device name is captured here and used as the key for the recent list.
      this.DeviceName = device.Name;
      this.Profile = profile;
      OnProfileSelected += handler;
    }
    #endregion
    #region Event Handlers

    /// <summary>
    /// The profile is recorded as recent before the event is raised, because the wrapper's handler
    /// rebuilds the tree from the recent list.
    /// </summary>
    void SelectExecute(object arg)
    {
      Locator.Options.DevicesAndProfilesOptions.RecentProfiles.AddRecent(DeviceName, Profile.Name);
      OnProfileSelected(this.Profile);
    }

    /// <summary>
    /// Selection is always allowed.
    /// </summary>
    bool CanSelectExecute(object obj)
    {
      return true;
    }
    #endregion
  }
}
