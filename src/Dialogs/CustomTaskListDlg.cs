/*
 * A generic choice dialog in which each added task carries a value of type T chosen by the caller,
 * and the dialog reports the value of the task picked. Callers construct it with a fallback value
 * and add tasks with a caption, a message and an icon. The icon is given either as a resource path
 * or as a loaded BitmapImage. After the dialog closes, callers read Result; if no task was
 * selected, Result keeps the fallback.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

using Ellemex.Recode.Resources;
using static Ellemex.Recode.ViewModels.TaskListVM;

namespace Ellemex.Recode.Dialogs
{
    public class CustomTaskListDlg<T> : BaseTaskListDlg
    {
        /// <summary>
        /// Base for both icon variants; holds the text shown for a task and the ID returned when
        /// that task is picked.
        /// </summary>
        private class ModeChoice : Task
        {
            private string _title;
            private string _description;

            public override string Title
            {
                get
                {
                    return _title;
                }

                set
                {
                    this.UpdateNotifyableProperty(ref _title, value, "Title");
                }
            }

            public override string Description
            {
                get
                {
                    return _description;
                }

                set
                {
                    this.UpdateNotifyableProperty(ref _description, value, "Description");
                }
            }

            /// <summary>
            /// Value copied into Result when this task is the selected one at close.
            /// </summary>
            public T ID { get; set; }
        }

        /// <summary>
        /// Icon given as a pack resource path; the AddTask overloads default to the command-link
        /// icon.
        /// </summary>
        private class ModeChoiceWithResourceIcon : ModeChoice
        {
            public string Icon { get; set; }

            public ModeChoiceWithResourceIcon(string name, string description, string icon, T id)
            {
                Title = name;
                Description = description;
                Icon = icon;
                ID = id;
            }
        }

        /// <summary>
        /// Icon given as a BitmapImage that is already loaded.
        /// </summary>
        private class ModeChoiceWithImage : ModeChoice
        {
            public BitmapImage Icon { get; set; }

            public ModeChoiceWithImage(string name, string description, BitmapImage icon, T id)
            {
                Title = name;
                Description = description;
                Icon = icon;
                ID = id;
            }
        }

        /// <summary>
        /// Holds the constructor's default until the dialog closes with a selected task.
        /// </summary>
        public T Result { get; private set; }

        public CustomTaskListDlg(T defaultResult) : base("MediaTypeItem")
        {
            Result = defaultResult;
        }

        /// <summary>
        /// Both strings are resource IDs, looked up through StringLoader before being passed on;
        /// the icon and index defaults are the same as in AddTask.
        /// </summary>
        public void AddTaskLocalized(string captionResId, string messageResId, T id, string icon = "/RecodeCore;component/Resources/Icons/icon_command_link_32.png", int index = -1)
        {
            AddTask(StringLoader.Load(captionResId), StringLoader.Load(messageResId), id, icon, index);
        }

        public void AddTask(string caption, string message, T id, string icon = "/RecodeCore;component/Resources/Icons/icon_command_link_32.png", int index = -1)
        {
            AddTaskInternal(new ModeChoiceWithResourceIcon(caption, message, icon, id), index);
        }

        public void AddTask(string caption, string message, T id, BitmapImage icon, int index = -1)
        {
            AddTaskInternal(new ModeChoiceWithImage(caption, message, icon, id), index);
        }

        /// <summary>
        /// Both AddTask overloads end here; index goes to AddButton unchanged, with -1 as the
        /// default.
        /// </summary>
        private void AddTaskInternal(ModeChoice modeChoice, int index)
        {
            AddButton(modeChoice, index);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            if (SelectedTask != null)
            {
                // Read only on close, so closing without a selection leaves the default, for
                // example Cancel in DeleteRunningJobDlg.
                Result = (SelectedTask as ModeChoice).ID;
            }

            base.OnClosed(e);
        }
    }
}
