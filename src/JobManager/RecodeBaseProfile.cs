// An encoding profile: who it is (GUID, name, device, the profile it derives from), one attribute per
// encoding setting, and the per-job output settings (quality, size, split, target, acceleration). A
// master profile also lists the values each setting allows; every other profile names its master.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Utilities;
using Resolution = Ellemex.Recode.CommonContracts.Encoding.Resolution;

namespace Ellemex.Recode.JobManager
{
    /// <summary>
    /// Holds one profile's identity, its encoding settings and its job settings, and moves them
    /// through CopyFrom, IsEqualTo, SaveToNode and Load. The XML attribute names used by SaveToNode
    /// and Load are the names paired with each setting in EncodingAttributes and JobAttributes.
    /// Renaming one there means values saved under the old name are no longer read back.
    /// </summary>
    public class RecodeBaseProfile : INotifyPropertyChanged
    {
        /// <summary>
        /// Bitrate limits keyed by codec, as Item1 minimum and Item2 maximum. Only Load fills this,
        /// from BitrateLimitation elements. SaveToNode writes no such elements, and CopyFrom leaves
        /// the limits of this instance as they are.
        /// </summary>
        private readonly Dictionary<VideoEncoding, Tuple<int, int>> _bitrateLimitations = new Dictionary<VideoEncoding, Tuple<int, int>>();

        /// <summary>
        /// Holds the translation behind LocalizedProfileName. Null or empty means that the getter
        /// falls back to ProfileName.
        /// </summary>
        private string _localizedProfileName;

        public RecodeBaseProfile()
        {
            // Strings start empty rather than null, so the getters return usable text before Load
            // or CopyFrom runs. Load keeps these values for any attribute the node lacks.
            GUID = string.Empty;
            ParentGUID = string.Empty;
            DeviceGUID = string.Empty;
            MasterGUID = string.Empty;
            ProfileName = string.Empty;
            MenuItemPath = string.Empty;
            // IsAvailable is neither saved nor loaded, so a profile read from XML keeps this true
            // until a caller changes it.
            IsAvailable = true;
            SupportedMediaTypes = new List<MediaSourceType>();
            SupportedOptions = new List<SupportedProfileOptions>();

            // Each setting is created here once and is never replaced. CopyFrom and Load write
            // into these instances, so references to them held elsewhere keep showing current
            // values.
            ContainerID = new ProfileAttribute<ContainerFormats>();
            VideoFormatID = new ProfileAttribute<VideoEncoding>();
            EncodingMethodID = new ProfileAttribute<EncodingPassValues>(EncodingPassValues.OnePass);
            FrameRateID = new ProfileAttribute<FrameRate>(FrameRate.Automatic);
            AspectRatioID = new ProfileAttribute<AspectSelection>(AspectSelection.Automatic);
            ResolutionID = new ProfileAttribute<Resolution>(Resolution.SameAsSource);
            ResizingMethodID = new ProfileAttribute<ResizingMethod>(ResizingMethod.Bicubic);
            DeinterlaceID = new ProfileAttribute<Deinterlacing>(Deinterlacing.AutoDetect);
            VideoBitRateModeID = new ProfileAttribute<BitrateMode>(BitrateMode.Constant);
            EncodingPrecisionID = new ProfileAttribute<double?>();
            MaxKeyframeInterval = new ProfileAttribute<int?>();
            MaxReferenceFrames = new ProfileAttribute<int?>();
            UMotionVectors = new ProfileAttribute<int?>();
            Deblocking = new ProfileAttribute<int?>();
            DeblockingStrength = new ProfileAttribute<int?>();
            FourMotionVectorsPM = new ProfileAttribute<int?>();
            BidirectPrediction = new ProfileAttribute<int?>();
            MaxConsBFrames = new ProfileAttribute<int?>();
            Cabac = new ProfileAttribute<int?>();
            WPrediction = new ProfileAttribute<int?>();
            InterlacedEnc = new ProfileAttribute<int?>();
            QuaterPixelPrecision = new ProfileAttribute<int?>();
            GMotionCompensation = new ProfileAttribute<int?>();
            Transform8x8 = new ProfileAttribute<int?>();
            PictureLevel = new ProfileAttribute<int?>();
            MacroblockLevel = new ProfileAttribute<int?>();
            Audio = new ProfileAudioAttributes();

            // Job settings get their own defaults here. IsEqualTo ignores them and CopyFrom copies
            // them only on request.
            OutputSizeTypeID = new ProfileAttribute<OutputSizeTypes>(OutputSizeTypes.NotSet);
            OutputFitToTargetSizeID = new ProfileEnumAttribute<OutputFitToTargetSize>(OutputFitToTargetSize.NotSet, OutputFitToTargetSize.Unknown);
            OutputSplitSizeID = new ProfileEnumAttribute<OutputSplitSize>(OutputSplitSize.NotSet, OutputSplitSize.MBRangeLimited);
            TargetTypeID = new ProfileAttribute<TargetType>(TargetType.LocalDrive);
        }

        /// <summary>
        /// Reads a profile written by <see cref="SaveToNode"/> (a "BaseProfile" element).
        /// </summary>
        public RecodeBaseProfile(XElement node)
            : this()
        {
            // The parameterless constructor runs first, so any value the node doesn't name keeps
            // its constructor default.
            Load(node);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Identity

        public string GUID { get; set; }

        /// <summary>
        /// GUID of the profile a user profile was made from; empty for the profiles that ship with the program.
        /// </summary>
        public string ParentGUID { get; set; }

        public string DeviceGUID { get; set; }

        public string ProfileName { get; set; }

        /// <summary>
        /// Display name; the profile name until the job stack sets the translation (copies don't take it over).
        /// </summary>
        public string LocalizedProfileName
        {
            // Setting null or an empty string reverts the display name to ProfileName.
            get { return string.IsNullOrEmpty(_localizedProfileName) ? ProfileName : _localizedProfileName; }
            set { _localizedProfileName = value; }
        }

        /// <summary>
        /// Sub-menu the profile is listed under ("A->B"), empty for the top level.
        /// </summary>
        public string MenuItemPath { get; set; }

        public bool IsNew { get; set; }

        public bool IsUserDefined { get; set; }

        /// <summary>
        /// False while a job uses a profile that no longer exists in the catalogue.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Media a profile can be used for; empty means all.
        /// </summary>
        public ICollection<MediaSourceType> SupportedMediaTypes { get; private set; }

        /// <summary>
        /// Pages of settings the user may edit (meaningful on master profiles).
        /// </summary>
        public ICollection<SupportedProfileOptions> SupportedOptions { get; private set; }

        public SubProfile SubProfile { get; set; }

        /// <summary>
        /// GUID of the master profile; a master names itself.
        /// </summary>
        internal string MasterGUID { get; set; }

        #endregion

        #region Encoding settings

        public ProfileAttribute<ContainerFormats> ContainerID { get; private set; }

        public ProfileAttribute<VideoEncoding> VideoFormatID { get; private set; }

        public ProfileAttribute<EncodingPassValues> EncodingMethodID { get; private set; }

        public ProfileAttribute<FrameRate> FrameRateID { get; private set; }

        public ProfileAttribute<AspectSelection> AspectRatioID { get; private set; }

        public ProfileAttribute<Resolution> ResolutionID { get; private set; }

        /// <summary>Width used when ResolutionID is Custom.</summary>
        public int ResolutionX { get; set; }

        /// <summary>Height used when ResolutionID is Custom.</summary>
        public int ResolutionY { get; set; }

        public ProfileAttribute<ResizingMethod> ResizingMethodID { get; private set; }

        public ProfileAttribute<Deinterlacing> DeinterlaceID { get; private set; }

        public ProfileAttribute<BitrateMode> VideoBitRateModeID { get; private set; }

        public ProfileAttribute<double?> EncodingPrecisionID { get; private set; }

        public ProfileAttribute<int?> MaxKeyframeInterval { get; private set; }

        public ProfileAttribute<int?> MaxReferenceFrames { get; private set; }

        public ProfileAttribute<int?> UMotionVectors { get; private set; }

        public ProfileAttribute<int?> Deblocking { get; private set; }

        public ProfileAttribute<int?> DeblockingStrength { get; private set; }

        public ProfileAttribute<int?> FourMotionVectorsPM { get; private set; }

        public ProfileAttribute<int?> BidirectPrediction { get; private set; }

        public ProfileAttribute<int?> MaxConsBFrames { get; private set; }

        public ProfileAttribute<int?> Cabac { get; private set; }

        public ProfileAttribute<int?> WPrediction { get; private set; }

        public ProfileAttribute<int?> InterlacedEnc { get; private set; }

        public ProfileAttribute<int?> QuaterPixelPrecision { get; private set; }

        public ProfileAttribute<int?> GMotionCompensation { get; private set; }

        public ProfileAttribute<int?> Transform8x8 { get; private set; }

        public ProfileAttribute<int?> PictureLevel { get; private set; }

        public ProfileAttribute<int?> MacroblockLevel { get; private set; }

        public ProfileAudioAttributes Audio { get; private set; }

        #endregion

        #region Job settings

        public ProfileAttribute<OutputSizeTypes> OutputSizeTypeID { get; private set; }

        public ProfileEnumAttribute<OutputFitToTargetSize> OutputFitToTargetSizeID { get; private set; }

        public ProfileEnumAttribute<OutputSplitSize> OutputSplitSizeID { get; private set; }

        public ProfileAttribute<TargetType> TargetTypeID { get; private set; }

        public HardwareAccelerationMode HardwareAcceleration { get; set; }

        public double VideoQuality { get; set; }

        public double VBRVideoQuality { get; set; }

        public bool HasCustomVideoQuality { get; set; }

        #endregion

        public void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call can't leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Takes over identity and encoding settings of <paramref name="source"/>; the job settings too when
        /// <paramref name="copyJobSettings"/> is set. With <paramref name="notify"/> all bindings are refreshed.
        /// </summary>
        public void CopyFrom(RecodeBaseProfile source, bool copyJobSettings = true, bool notify = false)
        {
            // Copying from itself or from null changes nothing and raises no notification.
            if (source == null || source == this)
            {
                return;
            }

            GUID = source.GUID;
            ParentGUID = source.ParentGUID;
            DeviceGUID = source.DeviceGUID;
            MasterGUID = source.MasterGUID;
            ProfileName = source.ProfileName;
            MenuItemPath = source.MenuItemPath;
            IsNew = source.IsNew;
            IsUserDefined = source.IsUserDefined;
            IsAvailable = source.IsAvailable;
            SubProfile = source.SubProfile;
            // New lists are made, so later edits to the source's collections don't show up in this
            // profile.
            SupportedMediaTypes = new List<MediaSourceType>(source.SupportedMediaTypes);
            SupportedOptions = new List<SupportedProfileOptions>(source.SupportedOptions);

            // Both sequences come from the same method, so the two sides list the same settings in
            // the same order.
            ProfileXml.CopyValues(EncodingAttributes(), source.EncodingAttributes());
            ResolutionX = source.ResolutionX;
            ResolutionY = source.ResolutionY;
            // The audio settings count as encoding settings and are copied whether or not job
            // settings are.
            Audio.CopyFrom(source.Audio);

            // Leaving this false lets a caller adopt another profile's encoding while keeping its
            // own output size, split, target, acceleration and quality values.
            if (copyJobSettings)
            {
                ProfileXml.CopyValues(JobAttributes(), source.JobAttributes());
                HardwareAcceleration = source.HardwareAcceleration;
                VideoQuality = source.VideoQuality;
                VBRVideoQuality = source.VBRVideoQuality;
                HasCustomVideoQuality = source.HasCustomVideoQuality;
            }

            if (notify)
            {
                // An empty property name tells INotifyPropertyChanged listeners that every
                // property may have changed, so bindings re-read all of them.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// True when both profiles encode alike; names and job settings don't count.
        /// </summary>
        public bool IsEqualTo(RecodeBaseProfile other)
        {
            if (other == null)
            {
                return false;
            }
            // Custom resolution is read from this profile only. Its ResolutionX and ResolutionY
            // are compared only then; otherwise they are ignored even if they differ.
            bool customSize = ResolutionID.ID == Resolution.Custom;
            // Zip pairs the settings by position, which works because both sequences come from
            // EncodingAttributes in the same order. All then requires every pair to match.
            // Example: both profiles Custom, one 720x576 and the other 720x480, gives false even
            // when every attribute matches. Identity fields and job settings are never compared.
            return EncodingAttributes().Zip(other.EncodingAttributes(), (mine, theirs) => mine.Value.ValueEquals(theirs.Value)).All(equal => equal)
                && (!customSize || (ResolutionX == other.ResolutionX && ResolutionY == other.ResolutionY))
                && Audio.IsEqualTo(other.Audio);
        }

        public bool HasBitrateLimitation(VideoEncoding codec)
        {
            // True only for codecs that a loaded BitrateLimitation element named.
            return _bitrateLimitations.ContainsKey(codec);
        }

        /// <summary>
        /// Lowest (Item1) and highest (Item2) video bitrate allowed for the codec.
        /// </summary>
        public Tuple<int, int> GetBitrateLimitation(VideoEncoding codec)
        {
            Tuple<int, int> limitation;
            // Returns null for a codec without a limit, so callers check it or call
            // HasBitrateLimitation first.
            return _bitrateLimitations.TryGetValue(codec, out limitation) ? limitation : null;
        }

        /// <summary>
        /// Writes the complete profile as a "BaseProfile" element.
        /// </summary>
        public XElement SaveToNode()
        {
            // Null strings are written as empty attributes. Enums are written by name, and the
            // lists are written as space-separated names, which ParseList reads back.
            var node = new XElement("BaseProfile",
                new XAttribute("GUID", GUID ?? string.Empty),
                new XAttribute("ParentGUID", ParentGUID ?? string.Empty),
                new XAttribute("DeviceGUID", DeviceGUID ?? string.Empty),
                new XAttribute("Master", MasterGUID ?? string.Empty),
                new XAttribute("Name", ProfileName ?? string.Empty),
                new XAttribute("MenuItemPath", MenuItemPath ?? string.Empty),
                new XAttribute("IsNew", IsNew),
                new XAttribute("IsUserDefined", IsUserDefined),
                new XAttribute("SubProfile", SubProfile.ToString()),
                new XAttribute("SupportedMediaTypes", string.Join(" ", SupportedMediaTypes)),
                new XAttribute("SupportedOptions", string.Join(" ", SupportedOptions)),
                new XAttribute("ResolutionX", ResolutionX),
                new XAttribute("ResolutionY", ResolutionY),
                new XAttribute("HardwareAcceleration", HardwareAcceleration.ToString()),
                new XAttribute("VideoQuality", VideoQuality),
                new XAttribute("VBRVideoQuality", VBRVideoQuality),
                new XAttribute("HasCustomVideoQuality", HasCustomVideoQuality));
            // Each setting is written under its paired name using its Text. SetAttributeValue
            // replaces an attribute of the same name rather than adding a second one.
            foreach (var attribute in EncodingAttributes().Concat(JobAttributes()))
            {
                node.SetAttributeValue(attribute.Key, attribute.Value.Text);
            }
            // Audio settings go into a child element, which Load reads back through
            // node.Element("Audio").
            node.Add(Audio.SaveToNode());
            return node;
        }

        /// <summary>
        /// Reads the values present in <paramref name="node"/>; settings it doesn't name keep their value.
        /// A master profile's node also lists allowed values and bitrate limits.
        /// </summary>
        internal void Load(XElement node)
        {
            // Every read passes the current value as the fallback. A missing attribute therefore
            // keeps what the profile already holds, and loading a partial node over an existing
            // profile only overlays the named values.
            GUID = node.GetAttribute("GUID", GUID);
            ParentGUID = node.GetAttribute("ParentGUID", ParentGUID);
            DeviceGUID = node.GetAttribute("DeviceGUID", DeviceGUID);
            MasterGUID = node.GetAttribute("Master", MasterGUID);
            ProfileName = node.GetAttribute("Name", ProfileName);
            MenuItemPath = node.GetAttribute("MenuItemPath", MenuItemPath);
            IsNew = node.GetBoolAttribute("IsNew", IsNew);
            IsUserDefined = node.GetBoolAttribute("IsUserDefined", IsUserDefined);
            SubProfile = node.GetEnumAttribute("SubProfile", SubProfile);
            HardwareAcceleration = node.GetEnumAttribute("HardwareAcceleration", HardwareAcceleration);
            ResolutionX = node.GetIntAttribute("ResolutionX", ResolutionX);
            ResolutionY = node.GetIntAttribute("ResolutionY", ResolutionY);
            VideoQuality = node.GetDoubleAttribute("VideoQuality", VideoQuality);
            VBRVideoQuality = node.GetDoubleAttribute("VBRVideoQuality", VBRVideoQuality);
            HasCustomVideoQuality = node.GetBoolAttribute("HasCustomVideoQuality", HasCustomVideoQuality);
            // The lists are replaced only when their attribute is present. A present but empty
            // attribute gives an empty list, which for SupportedMediaTypes means all media.
            if (node.Attribute("SupportedMediaTypes") != null)
            {
                SupportedMediaTypes = ParseList<MediaSourceType>((string)node.Attribute("SupportedMediaTypes"));
            }
            if (node.Attribute("SupportedOptions") != null)
            {
                SupportedOptions = ParseList<SupportedProfileOptions>((string)node.Attribute("SupportedOptions"));
            }

            // Encoding and job settings are read by the same names that SaveToNode writes them
            // under.
            ProfileXml.ReadAttributes(node, EncodingAttributes().Concat(JobAttributes()));
            Audio.Load(node.Element("Audio"));

            // Limits from an earlier Load stay in place. A codec named again is overwritten, and a
            // Codec value that doesn't parse as a VideoEncoding (matched without regard to case)
            // is skipped.
            foreach (var limitation in node.Elements("BitrateLimitation"))
            {
                VideoEncoding codec;
                if (Enum.TryParse((string)limitation.Attribute("Codec"), true, out codec))
                {
                    // Missing bounds widen the range: an element with Max 8000 and no Min stores
                    // (0, 8000), and one with neither stores (0, int.MaxValue).
                    _bitrateLimitations[codec] = Tuple.Create(limitation.GetIntAttribute("Min", 0), limitation.GetIntAttribute("Max", int.MaxValue));
                }
            }
        }

        /// <summary>
        /// The order here fixes the pairing in IsEqualTo and CopyFrom, and each name is also the
        /// XML attribute name. A setting left out of this list is not compared, copied, saved or
        /// loaded.
        /// </summary>
        private IEnumerable<KeyValuePair<string, IProfileAttribute>> EncodingAttributes()
        {
            yield return Pair("ContainerID", ContainerID);
            yield return Pair("VideoFormatID", VideoFormatID);
            yield return Pair("EncodingMethodID", EncodingMethodID);
            yield return Pair("FrameRateID", FrameRateID);
            yield return Pair("AspectRatioID", AspectRatioID);
            yield return Pair("ResolutionID", ResolutionID);
            yield return Pair("ResizingMethodID", ResizingMethodID);
            yield return Pair("DeinterlaceID", DeinterlaceID);
            yield return Pair("VideoBitRateModeID", VideoBitRateModeID);
            yield return Pair("EncodingPrecisionID", EncodingPrecisionID);
            yield return Pair("MaxKeyframeInterval", MaxKeyframeInterval);
            yield return Pair("MaxReferenceFrames", MaxReferenceFrames);
            yield return Pair("UMotionVectors", UMotionVectors);
            yield return Pair("Deblocking", Deblocking);
            yield return Pair("DeblockingStrength", DeblockingStrength);
            yield return Pair("FourMotionVectorsPM", FourMotionVectorsPM);
            yield return Pair("BidirectPrediction", BidirectPrediction);
            yield return Pair("MaxConsBFrames", MaxConsBFrames);
            yield return Pair("Cabac", Cabac);
            yield return Pair("WPrediction", WPrediction);
            yield return Pair("InterlacedEnc", InterlacedEnc);
            yield return Pair("QuaterPixelPrecision", QuaterPixelPrecision);
            yield return Pair("GMotionCompensation", GMotionCompensation);
            yield return Pair("Transform8x8", Transform8x8);
            yield return Pair("PictureLevel", PictureLevel);
            yield return Pair("MacroblockLevel", MacroblockLevel);
        }

        /// <summary>
        /// These are kept apart from the encoding settings so that IsEqualTo can skip them and
        /// CopyFrom can copy them on request.
        /// </summary>
        private IEnumerable<KeyValuePair<string, IProfileAttribute>> JobAttributes()
        {
            yield return Pair("OutputSizeTypeID", OutputSizeTypeID);
            yield return Pair("OutputFitToTargetSizeID", OutputFitToTargetSizeID);
            yield return Pair("OutputSplitSizeID", OutputSplitSizeID);
            yield return Pair("TargetTypeID", TargetTypeID);
        }

        /// <summary>
        /// Pairs a setting with the attribute name it is saved and loaded under.
        /// </summary>
        private static KeyValuePair<string, IProfileAttribute> Pair(string name, IProfileAttribute attribute)
        {
            return new KeyValuePair<string, IProfileAttribute>(name, attribute);
        }

        private static List<T> ParseList<T>(string text) where T : struct
        {
            var list = new List<T>();
            // Both spaces and commas separate names, so "X Y" and "X,Y" read alike. Null or empty
            // text gives an empty list.
            foreach (string name in (text ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                T value;
                // Names match without regard to case. Unknown names are dropped, and a repeated
                // name is kept once, so "X Y,X" gives [X, Y].
                if (Enum.TryParse(name, true, out value) && !list.Contains(value))
                {
                    list.Add(value);
                }
            }
            return list;
        }
    }
}
