/*
 * Window listing the audio and subtitle streams of the job view model's selected input, with tab 0
 * for audio and tab 1 for subtitles. On load it subscribes to MasterVM's CurrentViewModel changes
 * and to the job view model's PropertyChanged, and on unload it removes both. Changing the
 * selected item retitles the window and moves to a tab that has streams, or closes the window when
 * none remain. Changing the current view model closes it. Position is restored on construction and
 * saved on closing, and dragging a canvas resizes the window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Ellemex.Recode.Dialogs
{
	/// <summary>
	/// Interaction logic for StreamSelectionDlg.xaml
	/// </summary>
	public partial class StreamSelectionDlg
	{
		public StreamSelectionDlg(Ellemex.Recode.ViewModels.MediaContentJobVM jobViewModel, CommonContracts.IStreamContainer container, bool isAudio)
		{
			Owner = Application.Current.MainWindow;		
			InitializeComponent();

			DataContext = jobViewModel;	

			// Audio maps to tab 0, everything else to tab 1.
			streams.SelectedTabIndex = isAudio ? 0 : 1;

			// A null container leaves the title defined in XAML.
			if (container != null) UpdateTitle(container);

			Ellemex.Recode.Helper.Locator.Options.StreamSelectionWindowPos.SafeRestoreWindowPos(this);
		}

		#region Private Members
		private void HandleViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedItem")
			{
				Ellemex.Recode.ViewModels.MediaContentJobVM vm = this.DataContext as Ellemex.Recode.ViewModels.MediaContentJobVM;

				// A selection that is not a stream container closes the window.
				if (vm != null && vm.SelectedItem is CommonContracts.IStreamContainer)
				{
					// update Title
					CommonContracts.IStreamContainer container = (CommonContracts.IStreamContainer)vm.SelectedItem;
					UpdateTitle(container);

					// Example: with the audio tab showing and a new input that has only subtitles,
					// the tab moves to 1. An input with neither kind closes the window. If the
					// current tab already has streams, nothing changes.
					bool hasAudio = container.AudioStreams.Any();
					bool hasSubtitle = container.SubtitleStreams.Any();

					// Update SelectedTabItem, after a selection of another input file.
					if (streams.SelectedTabIndex == 0 && !hasAudio && hasSubtitle)	// selected Audio Tab is selected but input has no auido streams.
						streams.SelectedTabIndex = 1;
					else if (streams.SelectedTabIndex == 1 && !hasSubtitle && hasAudio) // selected Subtitle Tab is selected but input has no subtitle streams.
						streams.SelectedTabIndex = 0;
					else if (!hasSubtitle && !hasAudio)
						this.Close();
				}
				else
					this.Close();
			}
		}

		/// <summary>
		/// Fires on any change of MasterVM's CurrentViewModel.
		/// </summary>
		private void HandleViewModelChanged(object sender, EventArgs e)
		{
			this.Close();
			return;
		}

		/// <summary>
		/// The resource string is a format string that takes the container name as its only
		/// argument.
		/// </summary>
		private void UpdateTitle(CommonContracts.IStreamContainer container)
		{
			// set Title
			Title = string.Format(Ellemex.Recode.Resources.StringLoader.Load("idsStreamsDialogTitle"), container.Name);
		}


		#endregion Private Members

		#region Public Members
		public int SelectedTabIndex
		{
			get{ return streams.SelectedTabIndex; }
			set{ streams.SelectedTabIndex = value; }
		}
		#region Event-Handler
		#region mouse-handling for resizing the window

		/// <summary>
		/// Last mouse position relative to root; it is updated on every move so each move applies
		/// only the new delta.
		/// </summary>
		System.Windows.Point _startPoint;
		private void Canvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				System.Windows.Point endPoint = e.GetPosition(root);
				// Example: start (100,50) and move to (110,45) give width +10 and height −5.
				this.Width += (endPoint.X - _startPoint.X);
				this.Height += (endPoint.Y - _startPoint.Y);
				_startPoint = endPoint;
			}
		}

		private void Canvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Capturing the mouse keeps move events arriving while the pointer leaves the small
			// canvas.
			_startPoint = e.GetPosition(root);
			((FrameworkElement)sender).CaptureMouse();
		}

		private void Canvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			((FrameworkElement)sender).ReleaseMouseCapture();
		}
		#endregion mouse-handling for resizing the window

		#region subscribe and unsubscribe current ViewModel
		/// <summary>
		/// Kept so root_Unloaded removes the handler through the same descriptor.
		/// </summary>
		System.ComponentModel.DependencyPropertyDescriptor _dpdCurrentViewModel;
		private void root_Loaded(object sender, RoutedEventArgs e)
		{
			Ellemex.Recode.ViewModels.MediaContentJobVM vm = this.DataContext as Ellemex.Recode.ViewModels.MediaContentJobVM;
			if (vm != null) // If a window is null, a wrong Window was opened.
			{
				_dpdCurrentViewModel = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Ellemex.Recode.ViewModels.MasterVM.CurrentViewModelProperty, typeof(Ellemex.Recode.ViewModels.MasterVM));
				// The handler stays attached to the shared MasterVM until root_Unloaded removes
				// it.
				_dpdCurrentViewModel.AddValueChanged(Ellemex.Recode.Helper.Locator.Instance.MasterVM, HandleViewModelChanged);
				vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(HandleViewModelPropertyChanged);
			}
		}

		private void root_Unloaded(object sender, RoutedEventArgs e)
		{
			Ellemex.Recode.ViewModels.MediaContentJobVM vm = this.DataContext as Ellemex.Recode.ViewModels.MediaContentJobVM;
			if (vm != null) // If a window is null, a wrong Window was opened.
			{
				// Assumes root_Loaded ran with the same view model type, so the descriptor is set.
				_dpdCurrentViewModel.RemoveValueChanged(Ellemex.Recode.Helper.Locator.Instance.MasterVM, HandleViewModelChanged);
				// A new delegate instance still unsubscribes, because delegates compare by target
				// and method.
				vm.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(HandleViewModelPropertyChanged);
			}
		}
		#endregion subscribe and unsubscribe current ViewModel

		private void btnAbort_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion Event-Handler
		#endregion Public Members


		private void root_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Saves the position using the native window handle, which still exists during
            // Closing.
            Ellemex.Recode.Helper.Locator.Options.StreamSelectionWindowPos.SaveWindowPos(new WindowInteropHelper(this).Handle);
		}
	}
}
