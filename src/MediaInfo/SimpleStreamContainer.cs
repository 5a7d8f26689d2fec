/*
 * Holds fixed lists of audio, subtitle and video streams behind the stream-container interface.
 * Each argument that is given is copied into a new list, so a lazy query runs once here and later
 * changes to the source sequences are not seen. A null argument leaves its list null, so the
 * matching property returns null rather than an empty sequence. The other interface members return
 * neutral values, and disposal only sets a flag.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Recode.MediaInfo
{
    class SimpleStreamContainer : IStreamContainer
    {
        List<IAudioStream> _audioStreams;
        List<ISubtitleStream> _subtitleStreams;
        List<IVideoStream> _videoStreams;

        public SimpleStreamContainer(IEnumerable<IAudioStream> audioStreams, IEnumerable<ISubtitleStream> subtitleStreams, IEnumerable<IVideoStream> videoStreams)
        {
            if (audioStreams != null)
            {
                _audioStreams = new List<IAudioStream>(audioStreams);
            }
            if (subtitleStreams != null)
            {
                _subtitleStreams = new List<ISubtitleStream>(subtitleStreams);
            }
            if (videoStreams != null)
            {
                _videoStreams = new List<IVideoStream>(videoStreams);
            }
        }

        public IEnumerable<IAudioStream> AudioStreams
        {
            get { return _audioStreams; }
        }

        public IEnumerable<IVideoStream> VideoStreams
        {
            get { return _videoStreams; }
        }

        public IEnumerable<ISubtitleStream> SubtitleStreams
        {
            get { return _subtitleStreams; }
        }

        #region IMediaItem Members

        public int Rotate
        {
            get;
            set;
        }

        /// <summary>
        /// Always an empty rectangle; the container does no crop detection of its own.
        /// </summary>
        public CropRect GetAutoDetectedCrop()
        {
            return new CropRect();
        }

        #endregion IMediaItem Members

        #region IItem Members

        public int Index
        {
            get
            {
                return 0;
            }
        }

        int IItem.Index { get { return Index; } set { } }
        string IItem.Name { get { return string.Empty; } set { } }
        bool IItem.Enabled { get { return true; } set { } }
        long IItem.Size { get { return 0; } }
        string IItem.UniqueId { get { return string.Empty; } }
        bool IItem.CanSetName { get { return false; } }
        bool IItem.CanChangeEnabled { get { return false; } }
        IItem IItem.Parent { get { return null; } }
        IItem IItem.Next { get { return null; } }
        IItem IItem.Previous { get { return null; } }
        IItem IItem.FirstChild { get { return null; } }
        IEnumerable<IItem> IMediaItem.Children { get { return Enumerable.Empty<IItem>(); } }
        long IMediaItem.Duration { get { return 0; } }
        TrimRange IMediaItem.Trim { get { return new TrimRange(); } set { } }
        CropRect IMediaItem.Crop { get { return new CropRect(); } set { } }
        CropMode IMediaItem.CropMode { get { return default(CropMode); } set { } }
        CropAspectRatio IMediaItem.CropAspect { get { return default(CropAspectRatio); } set { } }

        #endregion IItem Members

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The empty delegate keeps the event non-null, so it can be raised without a null check
        /// even when no one has subscribed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion INotifyPropertyChanged Members

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release all resources
        /// if (releaseManagedResources) is true you are running from a call to IDisposable::Dispose
        /// if (releaseManagedResources) is false you are running from a call to a finalize
        /// </summary>
        /// <param name="releaseManagedResources">true if calling from IDisposable::Dispose</param>
        protected virtual void Dispose(bool releaseManagedResources)
        {
            // Repeat calls return here, so disposing twice has no further effect; nothing else is
            // released.
            if (_isDisposed) return;

            _isDisposed = true;
        }

        protected bool _isDisposed;

        #endregion IDisposable Members
    }
}
