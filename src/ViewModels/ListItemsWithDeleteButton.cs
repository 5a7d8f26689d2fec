// Entries of the option lists that have a delete button (preferred languages, custom profiles): the
// button's DeleteCommand raises DeleteSelectedItemEvent, and the owner of the list removes the entry.
using System;
using System.Windows.Input;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.ViewModels
{
    public abstract class ListItemWithDeleteButton : NotifyPropertyBase
    {
        private ICommand _deleteCommand;

        public event EventHandler DeleteSelectedItemEvent = delegate { };

        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(p => DeleteSelectedItemEvent(this, EventArgs.Empty))); }
        }
    }

    public class StringListItemWithDeleteButton : ListItemWithDeleteButton
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { UpdateNotifyableProperty(ref _name, value, "Name"); }
        }
    }

    public class ProfileListItemWithDeleteButton : ListItemWithDeleteButton
    {
        private RecodeBaseProfile _profile;

        public RecodeBaseProfile Profile
        {
            get { return _profile; }
            set { UpdateNotifyableProperty(ref _profile, value, "Profile"); }
        }
    }
}
