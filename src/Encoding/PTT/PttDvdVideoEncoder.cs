/*
 * Serves as the video side of the DVD encoder, reporting fixed values: width, height and frame
 * rate of 0 and an encoding of DVDVideo. Each getter builds a new fake property object on every
 * read.
 */
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    internal class PttDvdVideoEncoder : PttVideoEncoder
    {
		public PttDvdVideoEncoder(PttEncoder encoder) : base(encoder)
		{
		}
		public override IEncoderProperty<int> Width
		{
			get
			{
				return new PttEncodingPropertyFake<int>(0);
			}
		}
		public override IEncoderProperty<int> Height
		{
			get
			{
				return new PttEncodingPropertyFake<int>(0);
			}
		}
		public override IEncoderProperty<double> Framerate
		{
			get
			{
				return new PttEncodingPropertyFake<double>(0);
			}
		}
		public override IEncoderProperty<VideoEncoding> Encoding
		{
			get
			{
				return new PttEncodingPropertyFake<VideoEncoding>(VideoEncoding.DVDVideo);
			}
		}
	}
	// @} [TAG:class]
}
