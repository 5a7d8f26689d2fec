/*
 * Snapshots the trim range, rotation and crop settings of every media item under a media source
 * when constructed, and Restore writes those saved values back onto the same item objects. Each
 * item gets a private record whose fields hold the values read at construction time, so Restore
 * can be called more than once and returns to that state each time.
 */
using System;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper
{
    internal class VideoEditCache
    {
        public VideoEditCache(IMediaSource mediaSource)
        {
            if (mediaSource != null)
            {
                // Only descendants that are both media items and stream containers are recorded; a
                // null source leaves _storage null, which Restore treats as nothing to undo.
                _storage = mediaSource.Descendants().Where(o => o is IMediaItem && o is IStreamContainer)
                    .Select(o => new MediaItemStorage((IMediaItem) o)).ToList();
            }
        }

        private class MediaItemStorage
        {
            public MediaItemStorage(IMediaItem mediaItem)
            {
                // A null item leaves MediaItem null and every field at its default, so Restore on
                // that record does nothing.
                if (mediaItem != null)
                {
                    MediaItem = mediaItem;
                    TrimStart = mediaItem.Trim.Start;
                    TrimEnd = mediaItem.Trim.End;

                    Rotate = mediaItem.Rotate;

                    CropLeft = mediaItem.Crop.Left;
                    CropTop = mediaItem.Crop.Top;
                    CropRight = mediaItem.Crop.Right;
                    CropBottom = mediaItem.Crop.Bottom;
                    CropMode = mediaItem.CropMode;
                    CropAspect = mediaItem.CropAspect;
                }
            }

            public void Restore()
            {
                if (MediaItem != null)
                {
                    MediaItem.Rotate = Rotate;
                    // Crop and trim are assigned as new objects built from the saved components
                    // instead of reusing the objects that were read in the constructor.
                    MediaItem.Crop = new CropRect(CropLeft, CropTop, CropRight, CropBottom);
                    MediaItem.CropMode = CropMode;
                    MediaItem.CropAspect = CropAspect;
                    MediaItem.Trim = new TrimRange()
                    {
                        Start = TrimStart,
                        End = TrimEnd
                    };
                }
            }

            private IMediaItem MediaItem;

            private TimeSpan TrimStart;

            private TimeSpan TrimEnd;

            private int Rotate;

            private int CropLeft;
            private int CropTop;
            private int CropRight;
            private int CropBottom;
            private CropAspectRatio CropAspect;
            private CropMode CropMode;
        }

        public void Restore()
        {
            // True only when the cache was built from a null media source.
            if (_storage == null)
                return;

            foreach (var mediaItemStorage in _storage)
            {
                mediaItemStorage.Restore();
            }
        }
        
        private List<MediaItemStorage> _storage;
    }
}
