/*
 * A drop target that reports file drags through IsDragOver and plays an arrow storyboard while a
 * drag hovers over it. The preview drag handlers set IsDragOver and accept only file-drop data, as
 * a copy. Loaded fetches the storyboard resource and hooks its Completed event, which restarts the
 * animation as long as IsDragOver is still true, so the arrows loop until the drag ends.
 * _storyBoardRunning links both sides: drag-enter starts the storyboard only when the flag is
 * false, while completion and drop clear it. Unloaded unhooks the completion handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaction logic for DragAndDropControl.xaml
    /// </summary>
    public partial class DragAndDropControl
    {
        /// <summary>
        /// IsDragOver defaults to false; Description has no metadata, so it defaults to null.
        /// </summary>
        public static readonly DependencyProperty IsDragOverProperty = DependencyProperty.Register("IsDragOver", typeof(bool), typeof(DragAndDropControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(DragAndDropControl));

        private Storyboard _storyBoard;
        private bool _storyBoardRunning; // to prevent resetting of the storyboard as long as it is still running
        /// <summary>
        /// Kept in a field so that Unloaded can remove exactly the delegate instance that Loaded
        /// added.
        /// </summary>
        private EventHandler _storyBoardCompleted;

        public DragAndDropControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        #region public properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance [is drag over].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance [is drag over]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDragOver
        {
            get { return (bool)GetValue(IsDragOverProperty); }
            set { SetValue(IsDragOverProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        #endregion

        public void UserControl_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))   // this can pass even data is not coming from a Windows Explorer(!)
            {
                IsDragOver = true;

                // Begin(this, true) starts the storyboard as controllable on this control. If no
                // storyboard was found, drags still toggle IsDragOver but nothing animates.
                if ((this._storyBoard != null) && (this._storyBoardRunning == false))
                {
                    this._storyBoard.Begin(this, true);
                    this._storyBoardRunning = true;
                }

                // Copy tells the drag source the drop would be accepted; None gives the no-drop
                // cursor for every other data format.
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        public void UserControl_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (!e.KeyStates.HasFlag(DragDropKeyStates.LeftMouseButton))  // hide drop targets if mouse button is no longer pressed (this is a trick to determine if drag is completed)
            {
                IsDragOver = false;
            }
            else // this is necessary to find out if the cursor is really outside of the control or still somewhere here
            {
                // DragLeave also fires when the pointer merely crosses onto a child element, so
                // the control's rectangle is rebuilt in the parent's coordinates and checked
                // against the pointer. At an offset of (10,20) with size 100x50, a pointer at
                // (60,40) keeps IsDragOver true.
                Rect bounds = new Rect(this.TranslatePoint(new Point(0, 0), this.Parent as UIElement), new Size(this.ActualWidth, this.ActualHeight));
                IsDragOver = bounds.Contains(e.GetPosition(this.Parent as IInputElement));
            }
            e.Handled = true;
        }

        public void UserControl_PreviewDrop(object sender, DragEventArgs e)
        {
            // The storyboard is not stopped here; when it completes, the Completed handler sees
            // IsDragOver false and does not restart it.
            IsDragOver = false;
            _storyBoardRunning = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // FindResource throws when the key is missing; the empty catch then leaves
                // _storyBoard null, which turns the animation off everywhere else.
                this._storyBoard = this.FindResource("arrow move") as Storyboard;
                if (this._storyBoard != null)
                {
                    // Clearing the flag first means that, when the drag has ended, the storyboard
                    // stays stopped and the next drag-enter can start it again.
                    this._storyBoardCompleted = new EventHandler((object x, EventArgs y) =>
                    {
                        this._storyBoardRunning = false;
                        if ((this._storyBoard != null) && this.IsDragOver)
                        {
                            this._storyBoard.Begin(this, true);
                            this._storyBoardRunning = true;
                        }
                    });
                    this._storyBoard.Completed += this._storyBoardCompleted;
                }
            }
            catch (Exception) { }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._storyBoard != null)
            {
                this._storyBoard.Completed -= this._storyBoardCompleted;
            }
        }
    }
}
