/*
 * Video codec property for MP4 output. Setting a codec first selects the profile GUID, then pushes
 * the possibly corrected acceleration mode into the general container, and only then stores the
 * codec. The allowed codec list is fixed rather than read from the container.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System.Collections.Generic;
    using System.Linq;

    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.JobManager;

    internal class PttMp4VideoEncodingProperty : PttEncoderVideoEncodingProperty
    {
        private PttEncoder _encoder; 

        public PttMp4VideoEncodingProperty(PttProfilePropertyWrapper propertyWrapper, PttEncoder encoder) : base(propertyWrapper)
        {
            this._encoder = encoder;
            this.Restriction = PropertyRestriction.List;
        }

        public override VideoEncoding Value
        {
            get
            {
                return base.Value;
            }

            // The order matters: GetMp4GUID can rewrite the profile's HardwareAcceleration, so the
            // mode is read after that call so the container receives the corrected value.
            set
            {
                this.NDProfileGUID = NDGuids.GetMp4GUID(value, this._encoder.BaseProfile);
                var modeSelected = this._encoder.BaseProfile.HardwareAcceleration; // save hw mode here, because GetMp4GUID reads(!) it from profile

                var hwaModeProp = PttEncoderPropertyFactory.CreateHWAModeProperty(this._propertyWrapper.GeneralPropertyContainer);
                // The mode is written only if the general container supports the HWA property.
                hwaModeProp.SetValueIfSupported(modeSelected);

                base.Value = value;
            }
        }

        /// <summary>
        /// Routing through Value, not the base setter, keeps the GUID and acceleration side effects
        /// on this path.
        /// </summary>
        public override bool SetValueIfSupported(VideoEncoding value)
        {
            if (!this.IsSupported)
            {
                return false;
            }

            bool supported = this.SupportsValue(value);
            if (supported)
            {
                this.Value = value;
            }

            return supported;
        }

        public override IEnumerable<VideoEncoding> SupportedValues
        {
            get
            {
                // A new array is returned on each call, with the same two codecs whatever the
                // container reports.
                return new[] { VideoEncoding.AVC, VideoEncoding.MPEG4 };
            }
        }
    }
}
