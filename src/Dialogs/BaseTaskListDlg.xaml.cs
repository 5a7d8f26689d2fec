/*
 * The command-link task dialog behind CustomTaskListDlg<T>: a header text (txtHeader), a grid for
 * other content that is hidden until a subclass shows it (AlternativeContentGrid), one button per
 * task and an abort/cancel button. The tasks live in a TaskListVM, the DataContext, and are shown
 * with the DataTemplate whose resource key the constructor gets. Clicking a task makes it the
 * SelectedTask and closes the dialog; the abort button (or Esc) closes it with no task selected.
 * The dialog belongs to the main window once that is shown; callers may set another Owner.
 */
using System.Windows;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.Dialogs
{
    public partial class BaseTaskListDlg
    {
        private ButtonKind _abortButtonKind;

        public BaseTaskListDlg(string taskTemplateKey)
        {
            InitializeComponent();
            DataContext = new TaskListVM(TryFindResource(taskTemplateKey) as DataTemplate);
            AbortButtonKind = ButtonKind.Abort;

            var mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
            if (mainWindow != null && mainWindow.IsLoaded)
            {
                Owner = mainWindow;
            }
        }

        public TaskListVM.Task SelectedTask { get; set; }

        /// <summary>
        /// Which word the abort button shows.
        /// </summary>
        public ButtonKind AbortButtonKind
        {
            get { return _abortButtonKind; }
            set
            {
                _abortButtonKind = value;
                btnAbort.Content = value.ToString();
            }
        }

        /// <summary>
        /// Adds a task button at index, or at the end for an index outside the list (e.g. -1).
        /// </summary>
        protected void AddButton(TaskListVM.Task task, int index)
        {
            ((TaskListVM)DataContext).AddTask(task, index);
        }

        private void Task_Click(object sender, RoutedEventArgs e)
        {
            SelectedTask = ((FrameworkElement)sender).DataContext as TaskListVM.Task;
            Close();
        }
    }
}
