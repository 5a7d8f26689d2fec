namespace Ellemex.Recode.ViewModels
{
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.Encoding;
    using Ellemex.Recode.MediaInfo;

    /// <summary>
    /// Base class for media data (media source and encoder) driven objects.
    /// Exposes two properties:
    /// 	* MediaInfo to reflect the available media info
    /// 	* Encoder the available encoder 
    /// </summary>
    public abstract class MediaProvider
    {
        private IEncoder _encoder;
        private IMediaSource _mediaSource;
        private MediaInfo _mediaInfo;

        /// <summary>
        /// The media's source
        /// </summary>
        public IMediaSource MediaSource
        {
            get { return this._mediaSource; }
            set
            {
                this._mediaSource = value as IMediaSource;
            }
        }

        /// <summary>
        /// Info about the media file
        /// </summary>
        public virtual MediaInfo MediaInfo
        {
            get { return this._mediaInfo; }
            set
            {
                this._mediaInfo = value;
            }
        }

        /// <summary>
        /// Encoder used for encoding the media file (if applicable)
        /// </summary>
        public virtual IEncoder Encoder
        {
            get { return this._encoder; }
            set
            {
                this._encoder = value as IEncoder;
            }
        }
    }
}
