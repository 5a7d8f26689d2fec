/*
 * Wraps a single media source for a debug view. The source is exposed both directly and as a
 * one-element list, so it can bind to list or tree controls. The refresh command re-raises the
 * SelectedItem change notification so bindings read the selected item again, and it is enabled
 * only while an item is selected.
 */
using System.Collections.Generic;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
  internal class MediaSourceDebugVM : NotifyPropertyBase
  {
    public MediaSourceDebugVM(IMediaSource mediaSource)
    {
      MediaSource = mediaSource;
    }

    public IEnumerable<IMediaSource> MediaSourceEnumerable
    {
      get
      {
        // A new list is built on every read, so each MediaSourceEnumerable notification gives
        // bindings a fresh one-element collection.
        return new List<IMediaSource>() { MediaSource };
      }
    }

    public IMediaSource MediaSource
    {
      get { return _mediaSource; }
      protected set
      {
        _mediaSource = value;
        ReportPropertyChanged("MediaSource");
        ReportPropertyChanged("MediaSourceEnumerable");
      }
    }

    public IItem SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        // Changing the selection makes the refresh command re-evaluate CanExecute, which depends
        // on SelectedItem being non-null.
        _selectedItem = value;
        (this.RefreshCommand as RelayCommand).RaiseCanExecuteChanged();
        ReportPropertyChanged("SelectedItem");
      }
    }

    public System.Windows.Input.ICommand RefreshCommand
    {
      get
      {
        if (_refreshCommand == null)
        {
          _refreshCommand = new RelayCommand(a =>
          {
            ReportPropertyChanged("SelectedItem");
          }, a => { return SelectedItem != null; });
        }

        return _refreshCommand;
      }
    }

    private IMediaSource _mediaSource;

    private IItem _selectedItem;

    private RelayCommand _refreshCommand;
  }
}
