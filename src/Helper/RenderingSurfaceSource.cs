using System;
using System.Windows.Media;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Defines a class that can be used to define the rendering surface 
    /// of an AdvancedMediaPlayer instance.
    /// </summary>
    public sealed class RenderingSurfaceSource
    {
        #region Fields

        private ImageSource _source;

        #endregion

        /// <summary>
        /// Gets or sets the source image for the rendering surface. 
        /// </summary>
        public ImageSource Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    this.OnSourceChanged(this, new RenderingSurfaceSourceChangedEventArgs ( newSource : value, oldSource: _source));
                    _source = value;
                }
                    
            }
        }

        /// <summary>
        /// Dispatches an event every time the source of the rendering surface changes.
        /// </summary>
        public event EventHandler<RenderingSurfaceSourceChangedEventArgs> OnSourceChanged = delegate { };
    }

    public sealed class RenderingSurfaceSourceChangedEventArgs : EventArgs
    {
        public RenderingSurfaceSourceChangedEventArgs(ImageSource newSource, ImageSource oldSource)
        {
            this.NewSource = newSource;
            this.OldSource = oldSource;
        }

        public ImageSource OldSource { get; private set; }
        public ImageSource NewSource { get; private set; }
    }
}
