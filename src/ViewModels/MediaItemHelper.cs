/*
 * Immutable pair of a media item's unique ID and its enabled flag; both are set once in the
 * constructor.
 */
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.ViewModels
{
    public sealed class MediaItemHelper
    {
        public MediaItemHelper(string uniqueId, bool enabled)
        {
            this.Enabled = enabled;
            this.UniqueId = uniqueId;
        }

        public bool Enabled { get; private set; }
        public string UniqueId { get; private set; }
    }
}
