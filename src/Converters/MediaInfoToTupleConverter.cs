/*
 * Builds the list of (Property, value) pairs shown for an IMetadata. The parameter can narrow the
 * list to the audio, video or general property sets, and properties whose value is empty or "0"
 * are left out. Any value that is not IMetadata gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Ellemex.Recode.Helper.Metadata;

namespace Ellemex.Recode.Converters
{
    public class MediaInfoToTupleConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var metadata = value as IMetadata;

            if (metadata != null)
            {
                IEnumerable<Property> properties = metadata.Properties;

                if (parameter != null)
                {
                    // A null parameter keeps every property; a non-null parameter must be a string
                    // or the cast throws, and anything other than "audio" or "video" selects the
                    // general set.
                    switch ((string)parameter)
                    {
                        case "audio":
                            // Intersect keeps the order of metadata.Properties and drops
                            // duplicates.
                            properties = properties.Intersect(Helper.Metadata.Helper.AudioProperties);
                            break;
                        case "video":
                            properties = properties.Intersect(Helper.Metadata.Helper.VideoProperties);
                            break;
                        default:
                            properties = properties.Intersect(Helper.Metadata.Helper.GeneralProperties);
                            break;
                    }
                }

                // The Where lambda stores the fetched value in v and Select reads it back; this
                // relies on LINQ passing each element through Where and then Select before the
                // next one, and ToList runs the query at once so v is not reused later.
                string v = string.Empty;
                return properties
                    .Where(p => !String.IsNullOrEmpty(v = metadata.GetProperty(p)) && v != "0")
                    .Select(p => Tuple.Create(p, v))
                    .ToList();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
