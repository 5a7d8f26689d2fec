// The user's choices on one item of a job's media source (selection, name, trim, crop, rotation,
// quality, audio settings), kept with the job so they can be put back when the source is opened again.
using System;
using System.Globalization;
using System.Xml.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.JobManager
{
    /// <summary>
    /// Instances come only from FromItem, Load or Clone, because the constructor is private. Apply
    /// writes the saved choices back, and SaveToNode and Load round-trip them through XML.
    /// </summary>
    public class JobMediaSourceItem
    {
        private bool _enabled;
        private string _name;
        /// <summary>
        /// Set only when the source was an IMediaItem, or when Load parsed a Crop attribute. While
        /// false, _crop is null and the trim, crop and rotate fields are unset. Apply and
        /// SaveToNode read them only under this flag.
        /// </summary>
        private bool _hasMediaSettings;
        private TimeSpan _trimStart;
        private TimeSpan _trimEnd;
        private int[] _crop;
        private CropMode _cropMode;
        private CropAspectRatio _cropAspect;
        private int _rotate;
        /// <summary>
        /// Null means no quality was captured, so Apply leaves the item's quality as it is.
        /// </summary>
        private double? _quality;
        private ProfileAudioAttributes _audioAttributes;

        private JobMediaSourceItem()
        {
        }

        public string UniqueId { get; private set; }

        internal static JobMediaSourceItem FromItem(IItem item)
        {
            // The name is kept only if the item lets it be set. Otherwise _name stays null, which
            // Apply and SaveToNode treat as "nothing to restore".
            var saved = new JobMediaSourceItem { UniqueId = item.UniqueId, _enabled = item.Enabled };
            if (item.CanSetName)
            {
                saved._name = item.Name;
            }

            var mediaItem = item as IMediaItem;
            if (mediaItem != null)
            {
                saved._hasMediaSettings = true;
                // A null Trim or Crop is saved as a default TrimRange or CropRect, so Apply later
                // writes explicit values instead of null.
                var trim = mediaItem.Trim ?? new TrimRange();
                saved._trimStart = trim.Start;
                saved._trimEnd = trim.End;
                var crop = mediaItem.Crop ?? new CropRect();
                // The order is left, top, right, bottom. Apply, the "Crop" XML attribute (for
                // example "10,0,10,0") and Load all rely on it.
                saved._crop = new[] { crop.Left, crop.Top, crop.Right, crop.Bottom };
                saved._cropMode = mediaItem.CropMode;
                saved._cropAspect = mediaItem.CropAspect;
                saved._rotate = mediaItem.Rotate;
            }

            var compressable = item as ICompressableItem;
            if (compressable != null && compressable.CanSetQuality)
            {
                saved._quality = compressable.Quality;
            }

            var audio = item as IAudioStreamWithProfile;
            if (audio != null && audio.AudioAttributes != null)
            {
                // The stream's attributes are copied into a new object, so later edits on the
                // stream do not change this snapshot.
                saved._audioAttributes = new ProfileAudioAttributes();
                saved._audioAttributes.CopyFrom(audio.AudioAttributes);
            }
            return saved;
        }

        /// <summary>
        /// Puts the saved choices back on <paramref name="item"/>.
        /// </summary>
        public void Apply(IItem item)
        {
            if (item == null)
            {
                return;
            }
            // Enabled is written only when the item allows it and the value actually differs.
            if (item.CanChangeEnabled && item.Enabled != _enabled)
            {
                item.Enabled = _enabled;
            }
            if (item.CanSetName && _name != null)
            {
                item.Name = _name;
            }

            var mediaItem = item as IMediaItem;
            if (mediaItem != null && _hasMediaSettings)
            {
                // All saved media settings are written together, replacing whatever the item holds
                // now.
                mediaItem.Trim = new TrimRange { Start = _trimStart, End = _trimEnd };
                mediaItem.Crop = new CropRect(_crop[0], _crop[1], _crop[2], _crop[3]);
                mediaItem.CropMode = _cropMode;
                mediaItem.CropAspect = _cropAspect;
                mediaItem.Rotate = _rotate;
            }

            var compressable = item as ICompressableItem;
            if (compressable != null && compressable.CanSetQuality && _quality.HasValue)
            {
                compressable.Quality = _quality.Value;
            }

            var audio = item as IAudioStreamWithProfile;
            // Restoring needs the stream to already have attributes. Values are copied into that
            // existing object rather than replacing it.
            if (audio != null && audio.AudioAttributes != null && _audioAttributes != null)
            {
                audio.AudioAttributes.CopyFrom(_audioAttributes);
            }
        }

        internal JobMediaSourceItem Clone()
        {
            // MemberwiseClone copies every field. The audio attributes are then deep-copied so the
            // clone and the original never share that mutable object.
            var copy = (JobMediaSourceItem)MemberwiseClone();
            if (_audioAttributes != null)
            {
                copy._audioAttributes = new ProfileAudioAttributes();
                copy._audioAttributes.CopyFrom(_audioAttributes);
            }
            return copy;
        }

        internal XElement SaveToNode()
        {
            var node = new XElement("MediaSourceItem",
                new XAttribute("UniqueId", UniqueId ?? string.Empty),
                new XAttribute("Enabled", _enabled));
            if (_name != null)
            {
                node.SetAttributeValue("Name", _name);
            }
            if (_hasMediaSettings)
            {
                // Trim values are stored as tick counts, and Load turns them back with
                // TimeSpan.FromTicks.
                node.SetAttributeValue("TrimStart", _trimStart.Ticks);
                node.SetAttributeValue("TrimEnd", _trimEnd.Ticks);
                node.SetAttributeValue("Crop", string.Join(",", _crop));
                node.SetAttributeValue("CropMode", _cropMode.ToString());
                node.SetAttributeValue("CropAspect", _cropAspect.ToString());
                node.SetAttributeValue("Rotate", _rotate);
            }
            if (_quality.HasValue)
            {
                node.SetAttributeValue("Quality", _quality.Value);
            }
            if (_audioAttributes != null)
            {
                node.Add(_audioAttributes.SaveToNode());
            }
            return node;
        }

        internal static JobMediaSourceItem Load(XElement node)
        {
            var saved = new JobMediaSourceItem
            {
                UniqueId = node.GetAttribute("UniqueId", string.Empty),
                _enabled = node.GetBoolAttribute("Enabled", true),
                _name = node.GetAttribute("Name", null),
            };
            // The Crop attribute alone decides whether media settings are restored. If it is
            // missing, Split yields one empty entry, so the Length check fails and
            // _hasMediaSettings stays false.
            string[] crop = node.GetAttribute("Crop", string.Empty).Split(',');
            int left, top, right, bottom;
            if (crop.Length == 4
                && int.TryParse(crop[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out left)
                && int.TryParse(crop[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out top)
                && int.TryParse(crop[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out right)
                && int.TryParse(crop[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out bottom))
            {
                saved._hasMediaSettings = true;
                saved._crop = new[] { left, top, right, bottom };
                saved._trimStart = TimeSpan.FromTicks(node.GetLongAttribute("TrimStart", 0));
                // When these attributes are absent, TrimStart falls back to 0 ticks and TrimEnd to
                // -1 ticks.
                saved._trimEnd = TimeSpan.FromTicks(node.GetLongAttribute("TrimEnd", -1));
                saved._cropMode = node.GetEnumAttribute("CropMode", default(CropMode));
                saved._cropAspect = node.GetEnumAttribute("CropAspect", default(CropAspectRatio));
                saved._rotate = node.GetIntAttribute("Rotate", 0);
            }
            // Quality stays null unless the attribute is present.
            if (node.Attribute("Quality") != null)
            {
                saved._quality = node.GetDoubleAttribute("Quality", 0);
            }
            // Audio settings come from an <Audio> child, the element written by
            // ProfileAudioAttributes.SaveToNode.
            if (node.Element("Audio") != null)
            {
                saved._audioAttributes = new ProfileAudioAttributes();
                saved._audioAttributes.Load(node.Element("Audio"));
            }
            return saved;
        }
    }

    public static class JobMediaSourceItemFactory
    {
        public static JobMediaSourceItem Create(IItem item)
        {
            // A null item gives null instead of a snapshot.
            return item == null ? null : JobMediaSourceItem.FromItem(item);
        }
    }
}
