/*
 * Shows a waveform image for a local media source. The first time MediaSource is set to a Local
 * source, a WaveformRenderer is created for its file path and duration, and each progress report
 * from it redraws the image on the UI thread. When the grid's size changes, the GDI+ bitmap is
 * replaced by one of the new size and drawn again. Each drawing is converted to a BitmapImage and
 * exposed through Image. Unloading cancels an unfinished render and disposes of the bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Imaging;
using Ellemex.Recode.Log;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Controls
{
  public partial class WaveFormControl
  {
    public static readonly DependencyProperty MediaSourceProperty =
      DependencyProperty.Register("MediaSource",
                                  typeof(IMediaSource),
                                  typeof(WaveFormControl),
                                  new UIPropertyMetadata(
                                   (d, args) => (d as WaveFormControl).OnMediaSourceChanged(d, args)));
    public static readonly DependencyProperty ImageProperty =
      DependencyProperty.Register("Image",
                                  typeof(BitmapImage),
                                  typeof(WaveFormControl));

    private WaveformRenderer _renderer;
    private Bitmap _bitmap;

    public WaveFormControl()
    {
      InitializeComponent();
    }

    private void UpdateWaveForm()
    {
      // Nothing is drawn until both the renderer and a sized bitmap exist; both size changes and
      // progress reports call this method.
      if (_renderer != null && _bitmap != null)
      {
        _renderer.RenderToBitmap(_bitmap, Color.FromArgb(255, 128, 128, 128), Color.FromArgb(255, 255, 255, 255));
        Image = _bitmap.BitmapToBitmapImage();
      }
    }

    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (_bitmap != null)
      {
        // The previous bitmap holds GDI+ resources, so it is disposed of before it is replaced.
        _bitmap.Dispose();
      }
      // The size is truncated to whole pixels; for example, 300.7 by 80.2 becomes 300 by 80.
      _bitmap = new Bitmap((int)e.NewSize.Width, (int)e.NewSize.Height, PixelFormat.Format32bppArgb);
      UpdateWaveForm();
    }

    private void OnMediaSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
      // The renderer is created only once. Later MediaSource changes, and sources that are not
      // local, leave it as it is.
      if (_renderer == null &&
          MediaSource != null &&
          MediaSource.SourceType == MediaSourceType.Local)
      {
        _renderer = new WaveformRenderer(
          MediaSource.Uri.LocalPath,
          progress =>
          {
            // Invoke runs the redraw on the control's dispatcher thread, which is where the Image
            // dependency property can be set.
            Dispatcher.Invoke(new Action(() => UpdateWaveForm()));
          },
          TimeSpan.FromMilliseconds(MediaSource.Duration));
      }
    }

    public IMediaSource MediaSource
    {
      get { return (IMediaSource)GetValue(MediaSourceProperty); }
      set { SetValue(MediaSourceProperty, value); }
    }

    public BitmapImage Image
    {
      get { return (BitmapImage)GetValue(ImageProperty); }
      set { SetValue(ImageProperty, value); }
    }

    private void root_Unloaded(object sender, RoutedEventArgs e)
    {
      Contract.Requires(sender != null);
      Contract.Requires(e != null);

      // Cancels the render only if it has not finished yet; the bitmap is then disposed of and
      // cleared, so a later size change creates a new one.
      if (_renderer != null && !_renderer.IsFinished)
      {
        _renderer.Cancel();
      }

      if (_bitmap != null)
      {
        _bitmap.Dispose();
        _bitmap = null;
      }
    }
  }
}
