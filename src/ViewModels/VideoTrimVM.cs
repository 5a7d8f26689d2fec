/*
 * Edits the trim range of one media item for the time slider. A stored end of -1 ticks means
 * "until the end of the duration", and reads translate it back into the actual duration. The
 * setters keep 0 ≤ start ≤ end. The range is written back to an item only by UpdateMediaItem,
 * which ResetMediaItem calls before it switches to another item.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;

using System;
using System.Windows.Input;

namespace Ellemex.Recode.ViewModels
{
    public class VideoTrimVM : NotifyPropertyBase
    {
#region Commands

        /// <summary>
        /// Gets or sets the SetTrimStart command
        /// </summary>
        public ICommand SetTrimStartCommand
        {
            get
            {
                // Each read creates a new command. Parameters that are not a TimeSpan are ignored.
                return new RelayCommand(o =>
                {
                    if (o is TimeSpan)
                    {
                        RangeStart = (TimeSpan)o;
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the SetTrimEnd command
        /// </summary>
        public ICommand SetTrimEndCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (o is TimeSpan)
                    {
                        RangeEnd = (TimeSpan)o;
                    }
                });
            }
        }

#endregion

#region Events

        /// <summary>
        /// A changed range will trigger this event.
        /// </summary>
        public event EventHandler OnModifyed = (a, b) => { };

#endregion

#region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mediaItem"></param>
        /// <param name="duration"></param>
        public VideoTrimVM(IMediaItem mediaItem, TimeSpan duration)
        {
            ResetMediaItem(mediaItem);
            // The item is attached before the duration is set, and both calls re-announce the
            // range properties.
            SetDuration(duration);
        }

#endregion

#region Properties

        private TrimRange _trimRange;
        private IMediaItem _mediaItem;
        private TimeSpan _duration;

        /// <summary>
        /// Gets or sets the Trim Duration in the time slider.
        /// </summary>
        public TimeSpan RangeDuration
        {
            get
            {
                return RangeEnd.Subtract(RangeStart);
            }

            set
            {
                // A negative length collapses the range to its start. A length that would pass the
                // end is clamped to the full duration, for example a 60 s duration with a 50 s
                // start and 20 s length gives an end of 60 s, stored as -1. Any other value sets
                // the end to start plus length.
                if (value.Ticks < 0)
                {
                    RangeEnd = RangeStart;
                    return;
                }
                else if (_trimRange.Start + value > _duration)
                {
                    RangeEnd = _duration;
                    return;
                }
                RangeEnd = _trimRange.Start + value;
            }
        }

        /// <summary>
        /// Gets or sets the Trim Start in the time slider.
        /// </summary>
        public TimeSpan RangeStart
        {
            get
            {
                // Start is clamped to the duration only when read; the stored value is not
                // changed.
                return _trimRange.Start > _duration ? _duration : _trimRange.Start;
            }

            set
            {
                // A negative start becomes zero and a start past the end becomes the end. The
                // change check uses the stored start, not the clamped value.
                if (_trimRange.Start != value)
                {
                    if (value.Ticks < 0)
                    {
                        _trimRange.Start = new TimeSpan(0);
                    }
                    else if (value > RangeEnd)
                    {
                        _trimRange.Start = RangeEnd;
                    }
                    else
                    {
                        _trimRange.Start = value;
                    }

                    OnModifyed(this, EventArgs.Empty);

                    ReportPropertyChanged("RangeStart");
                    ReportPropertyChanged("RangeDuration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Trim End in the time slider.
        /// </summary>
        public TimeSpan RangeEnd
        {
            get
            {
                // -1 ticks is the sentinel for the full duration.
                return _trimRange.End.Ticks == -1 ? _duration : _trimRange.End;
            }

            set
            {
                if (value != _trimRange.End)
                {
                    // An end before the start is pinned to the start. An end at or past the
                    // duration is stored as -1 so that it follows later duration changes: a 90 s
                    // end on a 90 s clip reads 120 s after SetDuration(120 s).
                    if (value < RangeStart)
                    {
                        _trimRange.End = RangeStart;
                    }
                    else
                    {
                        _trimRange.End = value >= _duration ? TimeSpan.FromTicks(-1) : value;
                    }

                    OnModifyed(this, EventArgs.Empty);

                    ReportPropertyChanged("RangeEnd");
                    ReportPropertyChanged("RangeDuration");
                }
            }
        }

#endregion

        /// <summary>
        /// Passing the same item does nothing. Otherwise the current range is written to the old
        /// item first, then the new item's range, or a fresh one for null, is adopted without
        /// raising OnModifyed.
        /// </summary>
        public void ResetMediaItem(IMediaItem mediaItem)
        {
            if (_mediaItem == mediaItem)
            {
                return;
            }

            // Update our media item trim.
            UpdateMediaItem();

            _mediaItem = mediaItem;
            _trimRange = _mediaItem != null ? _mediaItem.Trim : new TrimRange();

            ReportPropertyChanged("RangeStart");
            ReportPropertyChanged("RangeEnd");
            ReportPropertyChanged("RangeDuration");
        }

        public void SetDuration(TimeSpan value)
        {
            // Every range read depends on the duration, so all three properties are re-announced.
            if (_duration != value)
            {
                _duration = value;

                ReportPropertyChanged("RangeStart");
                ReportPropertyChanged("RangeEnd");
                ReportPropertyChanged("RangeDuration");
            }
        }

        public void UpdateMediaItem()
        {
            if (_mediaItem != null)
            {
                _mediaItem.Trim = _trimRange;
            }
        }

        public void RevertToOriginal()
        {
            // OnModifyed is raised only when there was a non-empty range to discard. The reset
            // range reaches the media item only after UpdateMediaItem runs.
            if(_trimRange != null && !_trimRange.IsEmpty())
            {
                    OnModifyed(this, EventArgs.Empty);
            }

            _trimRange = new TrimRange();

            ReportPropertyChanged("RangeStart");
            ReportPropertyChanged("RangeEnd");
            ReportPropertyChanged("RangeDuration");
        }
    }
}
