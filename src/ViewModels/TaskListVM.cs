/*
 * Holds an observable list of tasks for display. AddTask gives each task the data template this
 * list was created with, then places it in the list.
 */
using System.Collections.ObjectModel;
using System.Windows;

using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
    public sealed class TaskListVM : ViewModelBase
    {
        public ObservableCollection<TaskListVM.Task> Tasks { get; private set; }
        private DataTemplate _template;

        public TaskListVM(DataTemplate template)
        {
            Tasks = new ObservableCollection<Task>();
            _template = template;
        }

        public void AddTask(Task task, int index)
        {
            task.ContentTemplate = _template;
            // An index outside 0..Count-1 appends. With 3 tasks, index 3 or -1 appends, while
            // index 1 inserts before the second task.
            if (index < 0 || index >= Tasks.Count)
            {
                Tasks.Add(task);
            }
            else
            {
                Tasks.Insert(index, task);
            }
        }

        public abstract class Task : NotifyPropertyBase
        {
            public abstract string Title { get; set; }
            public abstract string Description { get; set; }

            public DataTemplate ContentTemplate { get; set; }
        }
    }
}
