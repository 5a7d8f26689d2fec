/*
 * A selectable entry that pairs a display name with a data value. Setting IsChecked to true calls
 * the handler with the data, and an entry with children acts as a group that cannot be checked.
 */
using System.Collections.ObjectModel;

namespace Ellemex.Recode.ViewModels
{
  /// <summary>
  /// View Model for component selection.
  /// </summary>
  public class SelectionItem<T>
  {
    public delegate void SelectionHandler(T data);
    public event SelectionHandler OnCheckedChanged;

    public string Name { get; set; }

    public T Data { get; set; }

    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        _isChecked = value;
        if (value)
        {
          // Only a true value raises the event, and it is called without a null check, so a
          // non-null handler must have been passed to the constructor.
          OnCheckedChanged(Data);
        }
      }
    }

    public bool IsCheckable
    {
      get { return this.Children == null; }
    }

    public ObservableCollection<SelectionItem<T>> Children { get; set; }

    public SelectionItem(string name, T data, SelectionHandler handler, bool isChecked = false)
    {
      Name = name;
      OnCheckedChanged += handler;
      // The field is set directly so the initial checked state does not call the handler.
      _isChecked = isChecked;
      Data = data;
    }

    protected bool _isChecked;
  }
}
