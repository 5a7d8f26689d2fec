/*
 * Shows the audio and subtitle streams of one stream container for a media job and lets the user
 * enable, reorder and edit them. UpdateStreams rebuilds the AudioStreams and SubtitleStreams
 * collections from the container, wrapping each audio stream in an AudioProfileEditVM tied to an
 * encoder, and the tri-state header checkboxes are derived from those collections. Loaded hooks
 * the static drag-drop end event and the job's profile-reset event and then builds the lists,
 * while Unloaded undoes both, writes the container's settings back into the job encoder and drops
 * the collections. Changing StreamContainer writes back the old container before rebuilding for
 * the new one.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.DragDrop;
using Ellemex.Recode.Helper.Validation;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Controls
{
    /// <summary>
    /// Interaktionslogik für StreamSelectionControl.xaml
    /// </summary>
    public partial class StreamSelectionControl : UserControl
    {
        /// <summary>
        /// Used by the generic MoveItem to swap the underlying Index values of two items after
        /// their list positions have been swapped.
        /// </summary>
        private delegate void SwapAction<T>(T itemA, T itemB);

        /// <summary>
        /// The job whose ProfileResetComplete event is currently hooked, kept so SubscribeJob can
        /// unhook it again; at most one job is hooked at a time.
        /// </summary>
        private JobVMBase subscribedJobVM;

        /// <summary>
        /// Static ctor to activate the designer support.
        /// </summary>
        static StreamSelectionControl()
        {
            DesignerSupport.Initialize();
        }

        /// <summary>
        /// Parameterless ctor needed for the compiler, WPF and SystemExpression Blend.
        /// </summary>
        public StreamSelectionControl()
        {
            this.InitializeComponent();
            // Resubscribes only once the control is loaded, because root_Loaded does the first
            // subscription; a DataContext change alone does not rebuild the stream lists.
            this.DataContextChanged += (s, e) => { if (this.IsLoaded) this.SubscribeJob(DataContext as JobVMBase); };
        }

		private void root_Loaded(object sender, RoutedEventArgs e)
        {
			// Runs before UpdateStreams, so on first load the collections may still be null, for
			// which UpdateParentState returns false.
			this.AudioHeaderCheckBox.IsChecked = this.UpdateParentState(this.AudioStreams);
			this.SubtitlesHeaderCheckBox.IsChecked = this.UpdateParentState(this.SubtitleStreams);

            // DragDropHelper.EndDragDrop is static, so this handler is removed again in
            // root_Unloaded to keep the static event from holding on to the control.
            DragDropHelper.EndDragDrop += OnEndDragDrop;

            this.SubscribeJob(DataContext as JobVMBase);

            this.UpdateStreams();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            DragDropHelper.EndDragDrop -= OnEndDragDrop;

            // Writes the current container's settings back into the job's encoder before the
            // collections and encoder reference are dropped below.
            this.FinalizeStreams(this.StreamContainer as IStreamContainer);

            this.AudioStreams = null;
            this.SubtitleStreams = null;
            this.LocalEncoder = null;

            // Passing null only unhooks the previously subscribed job.
            this.SubscribeJob(null);
        }
        
        #region MoveUpCommand / MoveDownCommand

        /// <summary>
        /// Renumbers each audio stream's Index from 0 in the order of AudioStreams, so a drag that
        /// leaves the list as [B, A, C] gives B index 0, A index 1 and C index 2.
        /// </summary>
        private void OnEndDragDrop(object sender, DragDropHelper.DropFinishedEventArgs e)
        {
            int i = 0;
            foreach (var streamItem in this.AudioStreams)
            {
                streamItem.AudioStream.Stream.Index = i++;
            }

            // The lowercase audioStreams is the list box that shows the collection; the dropped
            // audio item becomes its selection.
            if ((e != null) && (e.DraggedItem is AudioProfileEditVM))
                this.audioStreams.SelectedItem = e.DraggedItem;
        }

        /// <summary>
        /// Set by UpdateStreams: a separately created encoder when the container has more than one
        /// audio stream, otherwise the job's default encoder; its FirstAudio is handed to each
        /// AudioProfileEditVM.
        /// </summary>
        public IEncoder LocalEncoder { get; private set; }

        #endregion

        /// <summary>
        /// Computes a tri-state header value: true when every child is enabled, false when none is
        /// or the list is null or empty, and null as soon as both kinds have been seen. For [on,
        /// off] the second item sets both flags and null is returned at once.
        /// </summary>
        private bool? UpdateParentState(IEnumerable<object> children)
		{
			bool anyChildChecked = false;
			bool anyChildNotChecked = false;
			if (children != null)
			{
				foreach (var item in children)
				{
					bool isChecked = false;

					// For audio entries the enabled state is read from the wrapped stream, not
					// from the view model itself.
					object o = item is AudioProfileEditVM ? (item as AudioProfileEditVM).AudioStream.Stream : item;

					// Items that are neither IItem nor MediaItemGroup count as not checked.
					if (o is IItem)
					{
						isChecked = (o as IItem).Enabled;
					}
					else if (o is MediaItemGroup)
					{
						isChecked = (o as MediaItemGroup).Enabled;
					}

					if (isChecked)
					{
						anyChildChecked = true;
					}
					else
					{
						anyChildNotChecked = true;
					}

					if (anyChildNotChecked && anyChildChecked)
					{
						return null; // indeterminated
					}
				}
			}
			return anyChildChecked;
		}

        /// <summary>
        /// Notifies the SelectionChanged handler, with null event arguments, and then recomputes
        /// the audio header state from the children.
        /// </summary>
        public void OnAudioCheckboxCheckedHandler(object sender, RoutedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, null);
            }

            this.AudioHeaderCheckBox.IsChecked = this.UpdateParentState(this.AudioStreams);
        }
        public void OnSubtitleCheckboxCheckedHandler(object sender, RoutedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, null);
            }

            this.SubtitlesHeaderCheckBox.IsChecked = this.UpdateParentState(this.SubtitleStreams);
        }

		public void OnParentCheckboxCheckedHandler(object sender, EventArgs e)
		{
			// Yields true only when IsChecked is true; both false and the indeterminate null give
			// false, so clicking an indeterminate header disables every child.
			bool isCheckedParent = (sender as CheckBox).IsChecked.GetValueOrDefault(false) == true ? (sender as CheckBox).IsChecked.HasValue : false;
            IEnumerable<object> children;
			// Any checkbox not named AudioHeaderCheckBox is treated as the subtitle header.
			if (string.Compare((sender as CheckBox).Name, "AudioHeaderCheckBox", StringComparison.OrdinalIgnoreCase) == 0)
				children = this.AudioStreams;
			else
				children = this.SubtitleStreams;

			if (children == null)
			{
				return;
			}

			foreach (var item in children)
			{
				object o = item is AudioProfileEditVM ? (item as AudioProfileEditVM).AudioStream.Stream : item;

				if (o is IItem)
				{
					(o as IItem).Enabled = isCheckedParent;
				}
				else if (o is MediaItemGroup)
				{
					(o as MediaItemGroup).Enabled = isCheckedParent;
				}
			}
		}

        /// <summary>
        /// A profile reset on the job rebuilds both stream lists from the container.
        /// </summary>
        private void HandleProfileResetComplete()
        {
            this.UpdateStreams();
        }

        /// <summary>
        /// Unhooks the old job before hooking the new one so no job is subscribed twice.
        /// </summary>
        private void SubscribeJob(JobVMBase jobVM)
        {
            if (this.subscribedJobVM != null)
                this.subscribedJobVM.ProfileResetComplete -= HandleProfileResetComplete;
            this.subscribedJobVM = jobVM;
            if (jobVM != null)
                jobVM.ProfileResetComplete += HandleProfileResetComplete;
        }

        /// <summary>
        /// Needs a MediaContentJobVM data context with an encoder collection; it looks up the
        /// encoder for the given container and applies the job's base profile and the container to
        /// it with the final flag true, whereas UpdateStreams uses false.
        /// </summary>
        private void FinalizeStreams(IStreamContainer streamContainer)
        {
            var jobVM = DataContext as MediaContentJobVM;

            if ((streamContainer == null) || (jobVM == null))
                return;

            if (jobVM.Encoder == null)
                return;

            var encoder = jobVM.Encoder[streamContainer];

            if (encoder != null)
            {
                EncoderFactory.SetEncoderProperties(encoder, jobVM.CurrentBaseProfileInfo, streamContainer, true);
            }
        }

        /// <summary>
        /// Rebuilds both collections, header states, the More/Less button visibility and the tab
        /// selection from StreamContainer and the MediaContentJobVM data context; if either is
        /// missing, both lists are cleared instead.
        /// </summary>
        private void UpdateStreams()
        {
            MediaContentJobVM vm = this.DataContext as MediaContentJobVM;
            if (this.StreamContainer != null && this.StreamContainer is IStreamContainer && vm != null)
            {
                //init target audio streams
                this.AudioStreams = new ObservableCollection<AudioProfileEditVM>();

                var container = this.StreamContainer as IStreamContainer;

                // Audio-only transcode jobs are flagged so the XAML can adapt to them.
                this.IsAudioFilesOnly = vm is TranscodeAudioJobVM;
                
                // This is the job's OutputIsDVD, not the control's dependency property of the same
                // name.
                if (vm.OutputIsDVD == false)
                {
                    // DVD menu containers get empty lists and return early, skipping the header
                    // and tab updates below.
                    if (container is IDvdMenu)
                    {
                        this.Clear();
                        return;
                    }

                    // Sorting by Index makes the list order follow the stream indices that
                    // MoveItem and drag-drop maintain.
                    var audioStreams = container.AudioStreams.OrderBy(o => o.Index).ToArray();

                    // With one or zero audio streams the job's default encoder is reused; with
                    // more, a new encoder is created and configured from this container alone.
                    if (audioStreams.Length > 1)
                    {
                        this.LocalEncoder = EncoderFactory.CreateEncoder(vm.CurrentBaseProfileInfo, 1);
                        EncoderFactory.SetEncoderProperties(this.LocalEncoder, vm.CurrentBaseProfileInfo, container, false);
                    }
                    else
                    {
                        this.LocalEncoder = vm.Encoder.Default;
                    }

                    // If no encoder is available, AudioStreams stays empty.
                    if (this.LocalEncoder != null)
                    {
                        // Editing is disabled only for an audio-only job with exactly one audio
                        // stream.
                        bool editDisabled = audioStreams.Count() == 1 && vm is TranscodeAudioJobVM;

						// Only the first audio entry may start expanded, and only if the saved
						// preference says so; with the preference set and three streams, the first
						// is expanded and the other two are collapsed.
						bool expanded = true;
						foreach (var audioStream in audioStreams)
                        {
							this.AudioStreams.Add(new AudioProfileEditVM(vm, LocalEncoder.FirstAudio, audioStream, editDisabled)
							{
								IsAudioEditingExpanded = Locator.Options.ViewPrefs.AudioTabMoreOptionsExpanded && expanded
							});
							expanded = false;
						}
                    }
                }
                else
                {
                    // For DVD output, entries get no encoder and editing stays enabled.
                    foreach (var audioStream in container.AudioStreams.OrderBy(o => o.Index))
                    {
                        this.AudioStreams.Add(new AudioProfileEditVM(vm, null, audioStream, false));
                    }
                }

                //init target subtitle streams
                this.SubtitleStreams = new ObservableCollection<ISubtitleStream>(container.SubtitleStreams.OrderBy(o => o.Index));
				this.AudioHeaderCheckBox.IsChecked = this.UpdateParentState(this.AudioStreams);

				// When no subtitle stream can change its enabled state, the subtitle header is
				// forced to false instead of being computed from the children.
				AnySelectableSubtitles = container.SubtitleStreams.Where(i => i.CanChangeEnabled).Any();
				this.SubtitlesHeaderCheckBox.IsChecked = AnySelectableSubtitles ? this.UpdateParentState(this.SubtitleStreams) : false;

                // Select first items in collections, so that all stream tabs contain valid info
                audioStreams.SelectedIndex = 0;
                // Selecting the first entries keeps every stream tab showing a valid item.
                subtitleStreams.SelectedIndex = 0;

                // The More/Less buttons only make sense with more than one audio stream.
                MoreLessButtons.Visibility = AudioStreams.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

                EnsureValidTabSelection();
            }
            else
            {
                this.Clear();
            }
        }

        /// <summary>
        /// Changes the tab only when there is no audio: index 2 when there are no subtitles either,
        /// otherwise index 1; with audio present the current tab is kept.
        /// </summary>
        private void EnsureValidTabSelection()
        {
            // Ensure we select a valid tab if we have no audio
            if (!AudioStreams.Any())
            {
                if (!SubtitleStreams.Any())
                {
                    // Select empty video tab
                    SelectedTabIndex = 2;
                }
                else
                {
                    // Select subtitle tab
                    SelectedTabIndex = 1;
                }
            }
        }

        /// <summary>
        /// Replaces the lists with empty collections rather than null, so bindings and later
        /// enumeration see no items.
        /// </summary>
        private void Clear()
        {
            this.AudioStreams = new ObservableCollection<AudioProfileEditVM>();
            this.SubtitleStreams = new ObservableCollection<ISubtitleStream>();
        }

        public System.Windows.Input.ICommand MoveUp
        {
            // A new command is built on every read; the parameter is the item to move, and -1
            // moves it one place up.
            get { return new RelayCommand(param => MoveItem(param, -1)); }
        }

        public System.Windows.Input.ICommand MoveDown
        {
            get { return new RelayCommand(param => MoveItem(param, 1)); }
        }

        /// <summary>
        /// Dispatches by item type to the typed MoveItem; any other parameter is ignored.
        /// </summary>
        private void MoveItem(object item, int offset)
        {
            if (item is AudioProfileEditVM)
            {
                MoveItem<AudioProfileEditVM>((AudioProfileEditVM)item, offset, this.AudioStreams, this.audioStreams, (a, b) =>
                {
                    StreamSelectionControl.SwapIndexes(a.AudioStream.Stream, b.AudioStream.Stream);
                });
            }
            else if (item is ISubtitleStream)
            {
                MoveItem<ISubtitleStream>((ISubtitleStream)item, offset, this.SubtitleStreams, this.subtitleStreams, (a, b) =>
                {
                    StreamSelectionControl.SwapIndexes(a, b);
                });
            }
        }

        /// <summary>
        /// Swaps the item with its neighbour at the given offset if both positions are in range.
        /// For [A, B, C], moving B by -1 gives indexOf 1 and newIndex 0, then [B, A, C], B selected
        /// and the Index values of B and A exchanged; moving the first item up does nothing.
        /// </summary>
        private static void MoveItem<T>(T item, int offset, ObservableCollection<T> items, ListBox listBox, SwapAction<T> action)
        {
            if ((item == null) || (items == null))
                return;
            
            int indexOf = items.IndexOf(item);
            int newIndex = indexOf + offset;
            if (indexOf != -1 && newIndex >= 0 && newIndex < items.Count)
            {
                // Deselect item
                listBox.SelectedItem = null;

                // Swap items
                items[indexOf] = items[newIndex];
                // Selection was cleared first and is set again to the moved item after both slots
                // are updated.
                items[newIndex] = item;

                //...and force SELECT on the item, but get the right item instance first
                listBox.SelectedItem = items[newIndex];

                // Swap item indexes
                action(item, items[indexOf]);
            }
        }

        /// <summary>
        /// Exchanges the Index values of two items, so A.Index 0 and B.Index 1 become 1 and 0; if
        /// either item is null nothing changes.
        /// </summary>
        private static void SwapIndexes(IItem itemA, IItem itemB)
        {
            if (itemA != null && itemB != null)
            {
                int tmp = itemB.Index;
                itemB.Index = itemA.Index;
                itemA.Index = tmp;
            }
        }

        #region EditAudioCommand

        public ICommand EditAudioCommand
        {
            get
            {
                // Any parameter that is not an AudioProfileEditVM becomes null and is ignored by
                // EditAudio.
                return new RelayCommand(param => EditAudio(param as AudioProfileEditVM));
            }
        }

        private void EditAudio(AudioProfileEditVM item)
        {
            // Acts only when the item is already expanded, then collapses all others so at most
            // one audio editor is open, and selects that item.
            if(item != null && item.IsAudioEditingExpanded)
            {
                // collapse all others
                foreach(AudioProfileEditVM citem in this.AudioStreams)
                {
                    if(citem != item)
                        citem.IsAudioEditingExpanded = false;
                }

                this.audioStreams.SelectedItem = item;
            }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Set by UpdateStreams from whether any subtitle stream allows changing its enabled state.
        /// </summary>
        public static readonly DependencyProperty AnySelectableSubtitlesProperty = DependencyProperty.Register("AnySelectableSubtitles",
                typeof(bool),
                typeof(StreamSelectionControl));

        public bool AnySelectableSubtitles
        {
            get { return (bool)GetValue(AnySelectableSubtitlesProperty); }
            set { SetValue(AnySelectableSubtitlesProperty, value); }
        }

        public static readonly DependencyProperty IsCompactModeProperty = DependencyProperty.Register("IsCompactMode",
                typeof(bool),
                typeof(StreamSelectionControl),
                new PropertyMetadata((d, e) =>
                {
                    // Sadly a "real" <Setter Target=""> does not work with Style instances in xaml, hence we need to toggle Style on demand here.
                    // This keeps us from requiring sizable layout changes in VisualStudio xaml designer - as opposed to having SC Expression create the setter in xaml designer.
                    StreamSelectionControl view = d as StreamSelectionControl;
                    // Only a true value applies the compact tab style; a false value changes no
                    // style.
                    if (view != null && view.IsCompactMode == true)
                    {
                        // Find named / shared resource, fetch it as a style then apply to TabControl
                        view.TabControl.Style = view.FindResource("StyleTabControlCompact") as Style;
                    }
                }));

        /// <summary>
        /// Gets or sets a value indicating whether compact mode is enabled.
        /// If enabled, the tab control style is applied. TabControl styling is specific for compactness.
        /// </summary>
        public bool IsCompactMode
        {
            get { return (bool)GetValue(IsCompactModeProperty); }
            set { SetValue(IsCompactModeProperty, value); }
        }

        /// <summary>
        /// Defaults to 0; EnsureValidTabSelection may set it to 1 or 2 when there is no audio.
        /// </summary>
        public static readonly DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register("SelectedTabIndex",
                typeof(int),
                typeof(StreamSelectionControl),
				new PropertyMetadata(0));
        
        /// <summary>
        /// Defines the selected tab index for the <see cref="StreamSelectionControl"/>.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return (int)GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        /// <summary>
        /// The backing field for the output is dvd bool dependency property.
        /// </summary>
        public static readonly DependencyProperty OutputIsDVDProperty = DependencyProperty.Register("OutputIsDVD",
                typeof(bool),
                typeof(StreamSelectionControl));

        /// <summary>
        /// Gets or sets a value indicating whether the output is a DVD.
        /// </summary>
        /// <value><c>true</c> if the output is a DVD; otherwise, <c>false</c>.</value>
        public bool OutputIsDVD
        {
            get { return (bool)this.GetValue(OutputIsDVDProperty); }
            set { this.SetValue(OutputIsDVDProperty, value); }
        }

        /// <summary>
        /// The backing field for the stream container dependency property.
        /// </summary>
        public static readonly DependencyProperty StreamContainerProperty = DependencyProperty.Register("StreamContainer",
                typeof(IItem),
                typeof(StreamSelectionControl),
                new UIPropertyMetadata((d, e) => { StreamSelectionControl that = d as StreamSelectionControl; if (that != null) { that.FinalizeStreams(e.OldValue as IStreamContainer); that.UpdateStreams(); } }));

        /// <summary>
        /// Gets or sets the stream container.
        /// </summary>
        /// <value>The stream container.</value>
        public IItem StreamContainer
        {
            // Every new value triggers FinalizeStreams on the old container and then UpdateStreams
            // for the new one.
            get { return (IItem)this.GetValue(StreamContainerProperty); }
            set { this.SetValue(StreamContainerProperty, value); }
        }

        /// <summary>
        /// The backing field for the selection changed dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.Register("SelectionChanged",
                typeof(RoutedEventHandler),
                typeof(StreamSelectionControl));
        /// <summary>
        /// Gets or sets the selection changed.
        /// </summary>
        /// <value>The selection changed.</value>
        public RoutedEventHandler SelectionChanged
        {
            // Stored as a dependency property and invoked directly by the checkbox handlers with
            // null event arguments.
            get { return (RoutedEventHandler)this.GetValue(SelectionChangedProperty); }
            set { this.SetValue(SelectionChangedProperty, value); }
        }

        /// <summary>
        /// The backing field for the output audio streams dependency property.
        /// </summary>
        public static readonly DependencyProperty AudioStreamsProperty = DependencyProperty.Register("AudioStreams",
                typeof(ObservableCollection<AudioProfileEditVM>),
                typeof(StreamSelectionControl));
        /// <summary>
        /// Gets or sets the output audio streams.
        /// </summary>
        /// <value>The output audio streams.</value>
        public ObservableCollection<AudioProfileEditVM> AudioStreams
        {
            // Replaced as a whole by UpdateStreams and Clear and set to null on unload, so
            // bindings see a new collection rather than item changes.
            get { return (ObservableCollection<AudioProfileEditVM>)this.GetValue(AudioStreamsProperty); }
            set { this.SetValue(AudioStreamsProperty, value); }
        }

        /// <summary>
        /// The backing field for the output subtitle streams dependency property.
        /// </summary>
        public static readonly DependencyProperty SubtitleStreamsProperty = DependencyProperty.Register("SubtitleStreams",
                typeof(ObservableCollection<ISubtitleStream>),
                typeof(StreamSelectionControl));
        /// <summary>
        /// Gets or sets the output subtitle streams.
        /// </summary>
        /// <value>The output subtitle streams.</value>
        public ObservableCollection<ISubtitleStream> SubtitleStreams
        {
            get { return (ObservableCollection<ISubtitleStream>)this.GetValue(SubtitleStreamsProperty); }
            set { this.SetValue(SubtitleStreamsProperty, value); }
        }

        /// <summary>
        /// The backing field for the show file size dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowFileSizeProperty = DependencyProperty.Register("ShowFileSize",
                typeof(bool),
                typeof(StreamSelectionControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets a value indicating whether the file size is shown.
        /// </summary>
        /// <value><c>true</c> if the file size is shown; otherwise, <c>false</c>.</value>
        public bool ShowFileSize
        {
            get { return (bool)this.GetValue(ShowFileSizeProperty); }
            set { this.SetValue(ShowFileSizeProperty, value); }
        }

        /// <summary>
        /// Set by UpdateStreams to whether the job is a TranscodeAudioJobVM.
        /// </summary>
        public static readonly DependencyProperty IsAudioFilesOnlyProperty =
            DependencyProperty.Register("IsAudioFilesOnly", typeof(bool), typeof(StreamSelectionControl),
                new PropertyMetadata(false));

        public bool IsAudioFilesOnly
        {
            get { return (bool)this.GetValue(IsAudioFilesOnlyProperty); }
            set { this.SetValue(IsAudioFilesOnlyProperty, value); }
        }



        #endregion

        /// <summary>
        /// Saves whether any audio entry is expanded as the preference that UpdateStreams reads to
        /// decide whether the first entry starts expanded.
        /// </summary>
        private void DisclosureButton_Click(object sender, RoutedEventArgs e)
        {
            // write back in case is switched (same as ReselectMenues)
            Locator.Options.ViewPrefs.AudioTabMoreOptionsExpanded = AudioStreams.Any(i => i.IsAudioEditingExpanded);
        }
    }
}
