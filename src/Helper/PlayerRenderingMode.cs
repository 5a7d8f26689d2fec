/*
 * Player rendering modes; every member except Undefined has a Description string that
 * RenderingModeType repeats as a constant.
 */
using System.ComponentModel;

namespace Ellemex.Recode.Helper
{
    public enum PlayerRenderingMode
{
        [Description("NMPC.RenderingMode.Stretch..{B571BEB6-EABD-49AD-B6FB-37236A312E1E}")]
        Stretch,
        [Description("NMPC.RenderingMode.StretchNonlinear..{DC9A548B-DBF6-4303-9E63-722951A2DEE2}")]
        StretchNonlinear,
        /// <summary>
        /// The name StretchFree differs from its Description text, which ends in StretchFreeAr;
        /// RenderingModeType.StretchFree holds that same text.
        /// </summary>
        [Description("NMPC.RenderingMode.StretchFreeAr..{41BE1B72-984D-4082-96F8-B9E5FA0D336A}")]
        StretchFree,
        [Description("NMPC.RenderingMode.StretchAuto..{CAF8B9D2-CED1-4889-83E0-F5E9F608D171}")]
        StretchAuto,
        [Description("NMPC.RenderingMode.Free..{D43F5B11-8F6F-4bd5-B67F-947594732211}")]
        Free,
        [Description("NMPC.RenderingMode.SourceSize..{9687460E-5820-41DB-9251-28205B47D191}")]
        SourceSize,
        [Description("NMPC.RenderingMode.SourceSizeFlexible..{484970C7-9736-49B6-95CC-AEEC093D9164}")]
        SourceSizeFlexible,
        [Description("NMPC.RenderingMode.SourceSizeFlexibleFreeAr..{4BDD8DFD-EA33-4320-B3CA-A7045093F887}")]
        SourceSizeFlexibleFreeAspectRatio,
        /// <summary>
        /// Undefined is the last member and the only one without a Description, so
        /// RenderingModeType has no constant for it.
        /// </summary>
        Undefined
    }
}
