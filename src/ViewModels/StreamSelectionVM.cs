/*
 * Builds the checkable list of audio or subtitle streams for one container and, unless the job
 * outputs to DVD, a button command that opens the stream settings dialog. Each SelectionItem wraps
 * one stream and reads and writes its Enabled flag directly, so ticking a box changes the stream
 * itself. A single dialog reference is kept in a static field shared by all instances, so every
 * list's button reuses the same open dialog and only switches its tab.
 */
using System;
using Ellemex.Recode.CommonContracts;
using System.Linq;
using Ellemex.Recode.Dialogs;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Ellemex.Recode.ViewModels
{
    class StreamSelectionVM
    {
        #region SelectionItem
        internal class SelectionItem
        {
            public virtual string Name 
            {
                get 
                {
                    return Data.Name;
                }
            }
            public IItem Data { get; private set; }
            public bool IsChecked
            {
                get 
                {
                    // A null Data reads as unchecked, but the setter writes to Data without a null
                    // check.
                    return Data != null && Data.Enabled;
                }
                set
                {
                    Data.Enabled = value;
                }
            }

            public bool IsCheckable
            {
                get
                {
                    // The base Command is always null, so plain items are checkable; only a
                    // subclass that overrides Command with a non-null value turns the checkbox
                    // off.
                    return Command == null;
                }
            }

            public virtual ICommand Command
            {
                get 
                { 
                    return null;
                }
            }

            public SelectionItem(IItem data)
            {
                Data = data;
            }

        }
        #endregion //SelectionItem


        public StreamSelectionVM(MediaContentJobVM jobViewModel, IStreamContainer container, bool isAudio)
        {
            if (isAudio)
            {
                // Items are sorted by stream Index ascending, whatever order the container holds
                // them in.
                Items = new ObservableCollection<SelectionItem>
                (
                    container.AudioStreams.OrderBy(o => o.Index).Select(o => new SelectionItem(o))
                );
            }
            else
            {
                Items = new ObservableCollection<SelectionItem>
                (
                    container.SubtitleStreams.OrderBy(o => o.Index).Select(o => new SelectionItem(o))
                );
            }
            // For DVD output ShowButton stays false and CommandName and Command stay null, so
            // there is nothing to bind a button to.
            if (!jobViewModel.OutputIsDVD)
            {
                ShowButton = true;
                CommandName = StringLoader.Load(isAudio ? "idsAudioSettingsCommand" : "idsSubtitleSettingsCommand");
                Command = new RelayCommand((o) => 
                {
                    // If the shared dialog is already showing, it is brought forward on the
                    // requested tab (0 for audio, 1 for subtitles) instead of opening a second
                    // one.
                    if (IsStreamSelectionDlgVisible())
                    {
                        _streamSelectionDlg.SelectedTabIndex = isAudio ? 0 : 1;
                        _streamSelectionDlg.Activate();
                    }
                    else
                    {
                        var dlg = new StreamSelectionDlg(jobViewModel, container, isAudio);
                        dlg.Show();

                        // Stored in the static field so that a later command from any instance
                        // finds this dialog.
                        _streamSelectionDlg = dlg;
                    }
                });
            }
        }

        public ObservableCollection<SelectionItem> Items
        {
            get;
            set;
        }

        public bool ShowButton
        {
            get;
            set;
        }

        public string CommandName
        {
            get;
            set;
        }

        public ICommand Command
        {
            get;
            set;
        }


        #region public static bool IsStreamSelectionDlgVisible and others ...
        /// <summary>
        /// Static, so it is shared by all StreamSelectionVM instances and tracks at most one
        /// dialog.
        /// </summary>
        private static StreamSelectionDlg _streamSelectionDlg = null;

        public static void CloseStreamSelectionDlg()
        {
            var dlg = _streamSelectionDlg;
            if (dlg != null)
            {
                dlg.Close();
            }
            _streamSelectionDlg = null;
        }

        public static bool IsStreamSelectionDlgVisible()
        {
            var dlg = _streamSelectionDlg;
            // A dialog that was closed or hidden counts as not visible, so the next command opens
            // a new dialog and replaces this reference.
            return dlg != null && dlg.IsVisible;
        }
        #endregion
    }
}
