/*
 * Presents several subtitle streams as one selectable subtitle entry named after its first stream.
 * Apart from Name, its subtitle members return fixed values rather than values from its streams,
 * and an empty sequence makes the constructor's index throw.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using System.Collections.Generic;


namespace Ellemex.Recode.MediaInfo
{
    public class SubtitleStreamGroup : MediaItemGroup, ISubtitleStream
    {
        public SubtitleStreamGroup(IEnumerable<ISubtitleStream> streams) : base(streams)
        {
            // SelectedSettings orders the subtitle groups by this name.
            Name = _items[0].Name;
        }

        public override string Name
        {
            get;
            set;
        }

        public string Language
        {
            get { return ""; }
        }


        public string TwoLetterLC
        {
            get { return "en"; }
        }


        public SubtitleExtension Extension
        {
            get { return SubtitleExtension.Template_Or_None; }
        }


        public int InternalIndex
        {
            get { return -1; }
        }
    }
}
