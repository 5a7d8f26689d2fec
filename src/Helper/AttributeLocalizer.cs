/*
 * Replaces the captions of the cached profile attribute items for each encoding option enum with
 * the enum's localized description, so option lists show text in the UI language.
 * LocalizeAllProfileAttributes is the single entry point, and each type goes through
 * GetLocalizedDescription, so captions come from StringLoader or DescriptionAttribute text.
 */
namespace Ellemex.Recode.Helper
{
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.JobManager;

    public static class AttributeLocalizer
    {
        private static void LocalizeCachedAttributes<T>()
        {
            // Items whose ID is not an enum are left alone, and an empty description never
            // overwrites an existing caption.
            foreach (var profileAttributeItem in (ProfileAttributeItem<T>.dict).Values)
            {
                var e = profileAttributeItem.ID as System.Enum;
                if (e != null)
                {
                    var localizedDescription = e.GetLocalizedDescription();
                    if (!string.IsNullOrEmpty(localizedDescription))
                    {
                        profileAttributeItem.Caption = localizedDescription;
                    }
                }
            }
        }

        /// <summary>
        /// Each call covers one enum type; profile attribute types not listed here keep their
        /// captions.
        /// </summary>
        public static void LocalizeAllProfileAttributes()
        {
            LocalizeCachedAttributes<ContainerFormats>();
            LocalizeCachedAttributes<VideoEncoding>();
            LocalizeCachedAttributes<EncodingPassValues>();
            LocalizeCachedAttributes<FrameRate>();

            LocalizeCachedAttributes<AspectSelection>();

            LocalizeCachedAttributes<Resolution>();
            LocalizeCachedAttributes<ResizingMethod>();
            LocalizeCachedAttributes<Deinterlacing>();
            LocalizeCachedAttributes<BitrateMode>();
            LocalizeCachedAttributes<BitrateMode>();
            LocalizeCachedAttributes<AudioBitRate>();
            LocalizeCachedAttributes<AudioEncoding>();
            LocalizeCachedAttributes<AudioSamplingRate>();

            LocalizeCachedAttributes<OutputFitToTargetSize>();
            LocalizeCachedAttributes<OutputSplitSize>();
            LocalizeCachedAttributes<AudioChannel>();
            LocalizeCachedAttributes<OutputSizeTypes>();
        }
    }
}
