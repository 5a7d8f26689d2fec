/*
 * Groups several media items so they can be shown and toggled as one entry. The constructor copies
 * the items, totals their sizes and listens to property changes from the last item only. Enabled
 * is read from the first item and written to every item, while Size is recomputed and reported
 * again whenever that last item reports a Size change. The crop, trim and rotate members only
 * store or return neutral values and never reach the items.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Recode.MediaInfo
{
    public abstract class MediaItemGroup : NotifyPropertyBase, IMediaItem
    {
        protected bool _isDisposed;

        /// <summary>
        /// Name of the group: Audio, Video, Subtitles....
        /// </summary>
        public abstract string Name { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks the group as disposed and stops listening to the last item, and repeat calls
        /// return at once; the contained items are not disposed here.
        /// </summary>
        protected virtual void Dispose(bool releaseManagedResources)
        {
            if (_isDisposed) return;

            if (releaseManagedResources && _items.Count > 0)
            {
                _items[_items.Count - 1].PropertyChanged -= OnItemPropertyChanged;
            }

            _isDisposed = true;
        }

        // NOT thread safe as the app may be doing interop calls on multiple threads
        protected List<IMediaItem> _items = new List<IMediaItem>();

        /// <summary>
        /// The items are enumerated once here, so a lazy query passed in runs only once. With an
        /// empty sequence no handler is attached and Size is 0.
        /// </summary>
        public MediaItemGroup(IEnumerable<IMediaItem> items)
        {
            foreach (IMediaItem i in items)
            {
                _items.Add(i);
            }

            if (_items.Count > 0)
            {
                // Only this item's changes are forwarded, so an Enabled or Size change on any
                // other item raises nothing for the group.
                _items[_items.Count - 1].PropertyChanged += OnItemPropertyChanged;
            }

            Size = _items.Sum((item) => item.Size);
        }

        public long Size
        {
            get;
            private set;
        }

        /// <summary>
        /// The only part of the interface we really want. To get at each item in the 
        /// group.
        /// </summary>
        public IEnumerable<IMediaItem> Items
        {
            get
            {
                foreach (IMediaItem i in _items)
                    yield return i;
            }
        }

        public bool Enabled
        {
            // Reads the first item and assumes all items share its state; on an empty group this
            // index throws.
            get { return _items[0].Enabled; }
            set
            {
                _items.ForEach((item) =>
                {
                    item.Enabled = value;
                });
            }
        }

        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Enabled")
            {
                ReportPropertyChanged("Enabled");
            }
            else if (args.PropertyName == "Size")
            {
                // The total is summed again over all items, not adjusted by a difference, so it
                // always matches the current sizes.
                Size = _items.Sum((item) => item.Size);
                ReportPropertyChanged("Size");
            }
        }

        public int Rotate
        {
            get;
            set;
        }

        public long Duration
        {
            get { return 0; }
        }

        public TrimRange Trim
        {
            get;
            set;
        }

        public CropRect Crop
        {
            get;
            set;
        }

        public CropAspectRatio CropAspect
        {
            get;
            set;
        }

        public CropMode CropMode
        {
            get;
            set;
        }

        public CropRect GetAutoDetectedCrop()
        {
            return new CropRect();
        }

        public int Index
        {
            get
            {
                return 0;
            }
        }

        int IItem.Index { get { return Index; } set { } }
        string IItem.UniqueId { get { return string.Empty; } }
        bool IItem.CanSetName { get { return false; } }
        bool IItem.CanChangeEnabled { get { return true; } }
        IItem IItem.Parent { get { return null; } }
        IItem IItem.Next { get { return null; } }
        IItem IItem.Previous { get { return null; } }
        IItem IItem.FirstChild { get { return null; } }
        IEnumerable<IItem> IMediaItem.Children { get { return Enumerable.Empty<IItem>(); } }
    }
}
