using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;

using System;
using System.Windows.Input;

namespace Ellemex.Recode.ViewModels
{
    /// <summary>
    /// View model for the embedded editor's rotate section
    /// </summary>
    public class VideoRotateVM : NotifyPropertyBase
    {
#region Events

        /// <summary>
        /// A changed rotation will trigger this event.
        /// </summary>
        public event EventHandler OnModifyed = (a, b) => { };

#endregion

#region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mediaItem"></param>
        public VideoRotateVM(IMediaItem mediaItem)
        {
            RotateCommand = new RelayCommand(o =>
                {
                    Rotate = o != null && o.ToString() == "1" ? Rotate + 90 : Rotate - 90;
                });
            ResetMediaItem(mediaItem);
        }

#endregion

#region Commands

        /// <summary>
        /// Gets or sets the Rotate command
        /// </summary>
        public ICommand RotateCommand { get; set; }

#endregion

#region Properties

        private int _rotate;
        private IMediaItem _mediaItem;

        /// <summary>
        /// Gets or sets the rotation angle in degrees.
        /// </summary>
        public int Rotate
        {
            get
            {
                return _rotate;
            }

            set
            {
                if (value < 0)
                {
                    value += 360;
                }
                else if (value >= 360)
                {
                    value -= 360;
                }

                if (_rotate != value)
                {
                    _rotate = value;

                    OnModifyed(this, EventArgs.Empty);

                    ReportPropertyChanged("Rotate");
                }
            }
        }

#endregion



        public void ResetMediaItem(IMediaItem mediaItem)
        {
            if (_mediaItem == mediaItem)
            {
                return;
            }

            // Update our media item rotation.
            UpdateMediaItem();

            _mediaItem = mediaItem;
            Rotate = _mediaItem != null ? _mediaItem.Rotate : 0;
        }

        public void UpdateMediaItem()
        {
            if (_mediaItem != null)
            {
                _mediaItem.Rotate = _rotate;
            }
        }

        public void RevertToOriginal()
        {
            OnModifyed(this, EventArgs.Empty);
            Rotate = 0;
        }
    }
}
