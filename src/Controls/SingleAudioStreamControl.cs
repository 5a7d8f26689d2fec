/*
 * Exposes an AudioProfileEditVM for the first audio stream of the item selected in a
 * MediaContentJobVM data context, and rebuilds it when the data context changes or the view model
 * raises ProfileHasChanged. The ProfileHasChanged subscription follows load state: Loaded
 * subscribes, Unloaded unsubscribes, and a data context change moves the subscription to the new
 * view model only while the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Controls
{
  public partial class SingleAudioStreamControl : UserControl
  {
    public static readonly DependencyProperty AudioProperty = DependencyProperty.Register("Audio", typeof(AudioProfileEditVM), typeof(SingleAudioStreamControl), new PropertyMetadata(null));

    public AudioProfileEditVM Audio
    {
      get { return (AudioProfileEditVM) GetValue(AudioProperty); }
      set { SetValue(AudioProperty, value); }
    }

    public SingleAudioStreamControl()
    {
      InitializeComponent();
    }

    private void root_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      MediaContentJobVM oldViewModel = e.OldValue as MediaContentJobVM;
      if (oldViewModel != null)
      {
        oldViewModel.ProfileHasChanged -= HandleProfileHasChanged;
      }
      MediaContentJobVM newViewModel = e.NewValue as MediaContentJobVM;
      // Before the control is loaded, root_Loaded subscribes instead, so no subscription is added
      // here.
      if (newViewModel != null && IsLoaded)
      {
        newViewModel.ProfileHasChanged += HandleProfileHasChanged;
      }
      Update();
    }

    private void Update()
    {
      MediaContentJobVM viewModel = this.DataContext as MediaContentJobVM;
      // Audio is set to null unless the data context is a MediaContentJobVM whose SelectedItem is
      // an IStreamContainer. When that container has no audio streams, FirstOrDefault passes null,
      // and the last argument tells whether the view model is a TranscodeAudioJobVM.
      if (viewModel != null && viewModel.SelectedItem is IStreamContainer)
      {
        // More audio streams, but only show the first one.
        Audio = new AudioProfileEditVM(viewModel, viewModel.Encoder.Default.FirstAudio, (viewModel.SelectedItem as IStreamContainer).AudioStreams.FirstOrDefault(), viewModel is TranscodeAudioJobVM);
      }
      else
      {
        Audio = null;
      }
    }

    private void root_Loaded(object sender, RoutedEventArgs e)
    {
      MediaContentJobVM viewModel = this.DataContext as MediaContentJobVM;
      if (viewModel != null)
      {
        viewModel.ProfileHasChanged += HandleProfileHasChanged;
      }
    }

    private void root_Unloaded(object sender, RoutedEventArgs e)
    {
      MediaContentJobVM viewModel = this.DataContext as MediaContentJobVM;
      if (viewModel != null)
      {
        viewModel.ProfileHasChanged -= HandleProfileHasChanged;
      }
    }

    void HandleProfileHasChanged()
    {
      Update();
    }
  }
}
