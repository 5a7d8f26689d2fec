/*
 * Sets up a DVD recompilation encoder by creating a profile of the DVD type and asking the base
 * for one audio stream. It then wraps general profile properties such as target size, split size,
 * quality focus, menus, user operations and layer break. Each wrapped setting is seeded from
 * application options through SetValueIfSupported, so options the profile does not support are
 * left at the profile's values.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT
{
    // @{ [TAG:class]
    public class PttDvdEncoder : PttEncoder
    {
		public IEncoderProperty<long> SplitSize { get; private set; }
		public IEncoderProperty<QualityDistribution> QualityFocus { get; private set; }
		public IEncoderProperty<bool> PUOPs { get; private set; }
		public IEncoderProperty<bool> LayerBreak { get; private set; }
		public IEncoderProperty<bool> KeepMenusInOriginalQuality { get; private set; }

		public PttDvdEncoder(RecodeBaseProfile baseProfile)
			: base(TranscodeHelper.CreateProfileNG("NMT.ProfileType.Dvd.Recompilation..{614550FC-3CCA-4B74-9411-08141E9743FC}"), baseProfile, 1)
		{
			// The base constructor leaves TargetSize unset, so it is assigned here.
			TargetSize = new PttLongProperty(Profile.PropertyContainer, "NMT.GeneralProperty.TargetSize");
			SplitSize = new PttLongProperty(Profile.PropertyContainer, "NMT.GeneralProperty.SplitSize");

			// "QualityFocus.None" maps to Unknown, which is the same value passed to the
			// converter's constructor.
			PropertyConverter<string, QualityDistribution> qualityConverter =
				new PropertyConverter<string, QualityDistribution>(string.Empty, QualityDistribution.Unknown)
				{
					{"QualityFocus.ExtraTitles", QualityDistribution.ExtraMenus},
					{"QualityFocus.MainMovie", QualityDistribution.MainMovie},
					{"QualityFocus.None", QualityDistribution.Unknown}
				};
			QualityFocus = new PttCustomTypeProperty<string, QualityDistribution>(Profile.PropertyContainer,
				"NMT.GeneralProperty.QualityFocus", qualityConverter);
			QualityFocus.SetValueIfSupported(Locator.Options.OutputOptions.QualityOption);

			KeepMenusInOriginalQuality = new PttBoolProperty(Profile.PropertyContainer, "NMT.GeneralProperty.KeepMenus");
			KeepMenusInOriginalQuality.SetValueIfSupported(Locator.Options.OutputOptions.KeepOriginalQuality);

			PUOPs = new PttBoolProperty(Profile.PropertyContainer, "NMT.GeneralProperty.Puo");
			// The options hold removal flags, so they are negated: user operations and the layer
			// break are kept unless removal is requested.
			PUOPs.SetValueIfSupported(!Locator.Options.DiscOptions.RemovePUOPs);

			LayerBreak = new PttBoolProperty(Profile.PropertyContainer, "NMT.GeneralProperty.LayerBreak");
			LayerBreak.SetValueIfSupported(!Locator.Options.DiscOptions.RemoveLayerBreak);
		}
	}
	// @} [TAG:class]
}
