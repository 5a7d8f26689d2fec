/*
 * Abstract base for media descriptions. The constructor sets neutral audio defaults plus Duration
 * and Title from the source. Derived constructors then assign their protected properties and call
 * GetPropertyValues last. That call copies every public property whose name matches a Property
 * enum member into a string dictionary. GetProperty and Properties read only that copy, so later
 * property changes are not seen, and both need GetPropertyValues to have run first because the
 * dictionary starts null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Helper.Metadata;

namespace Ellemex.Recode.MediaInfo
{
    public abstract class MediaInfo : NotifyPropertyBase, IMediaInfo, IMetadata
    {
        private Dictionary<Property, string> _propertyValues;

        public MediaInfo(IMediaSource mediaSource)
        {
            MediaSource = mediaSource;
            AudioChannels = 0;
            AudioSampleRate = 0;
            AudioBitRate = 0;
            AudioCodec = string.Empty;
            // TimeSpan counts 100 ns ticks, so a source duration of 90000 becomes 900,000,000
            // ticks, which is 90 seconds.
            Duration = new TimeSpan(MediaSource.Duration * 10000);
            Title = MediaSource != null ? MediaSource.Name : string.Empty;
        }

        public IMediaSource MediaSource { get; private set; }

        public int AudioChannels { get; protected set; }

        public BitrateMode AudioBitRateMode { get; protected set; }

        public int AudioBitRate { get; protected set; }

        public int AudioMaxBitRate { get; protected set; }

        public int AudioSampleRate { get; protected set; }

        public string AudioCodec { get; protected set; }

        public string Title { get; protected set; }

        public string FileName { get; protected set; }

        public string FolderPath { get; protected set; }

        public long FileSize { get; protected set; }

        public DateTime LastModified { get; protected set; }

        public int ProductionYear { get; protected set; }

        public string Genre { get; protected set; }

        public int TrackNumber { get; protected set; }

        public TimeSpan Duration { get; protected set; }

        /// <summary>
        /// Rebuilds the dictionary from scratch on each call. It is meant to run after a subclass
        /// has set all its values.
        /// </summary>
        protected void GetPropertyValues()
        {
            _propertyValues = new Dictionary<Property, string>();

            // GetType() is the runtime type, so public properties declared in subclasses are found
            // too.
            var properties = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (Property property in Enum.GetValues(typeof(Property)))
            {
                foreach (PropertyInfo propertyInfo in properties)
                {
                    // Names must match exactly. Enum members with no matching property get no
                    // entry, and break stops at the first match.
                    if (propertyInfo.Name == property.ToString())
                    {
                        // Each value is turned into text per Property by the metadata helper, so
                        // the stored string is already formatted.
                        _propertyValues[property] = Ellemex.Recode.Helper.Metadata.Helper.ConvertToString(propertyInfo.GetValue(this, null), property);
                        break;
                    }
                }
            }
        }

        public string GetProperty(Property property)
        {
            string value = string.Empty;
            // A Property with no entry yields an empty string rather than null or an exception.
            if (!_propertyValues.TryGetValue(property, out value))
            {
                value = string.Empty;
            }
            return value;
        }

        public IEnumerable<Property> Properties
        {
            get
            {
                // Lazily yields only the properties that received a value in GetPropertyValues.
                foreach (var key in _propertyValues.Keys)
                {
                    yield return key;
                }
            }
        }
    }
}
