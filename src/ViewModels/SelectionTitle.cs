/*
 * A title entry for the playback menu that is checked when it is the currently playing item and
 * falls back to a localized default name when unnamed. A multi-angle DVD or BD title nests one
 * child SelectionTitle per angle, which makes the title itself uncheckable.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
  public class SelectionTitle : SelectionItem<PttItem>
  {
    public SelectionTitle(string name, PttItem data, SelectionHandler handler, IMediaItem currentItem) :
      base(name, data, handler)
    {
      if (string.IsNullOrEmpty(name))
      {
        this.Name = StringLoader.Load("idsDefault");
      }

      _isChecked = currentItem == data;

      if (data is PttDvdMultiAngleTitle || data is PttBdMultiangleTitle)
      {
        this.Children = new ObservableCollection<SelectionItem<PttItem>>(
          from item in data.Children.Where(o => o is PttDvdAngle || o is PttBdAngle)
          select new SelectionTitle(item.Name, item as PttItem, handler, currentItem));
      }
    }
  }
}
