/*
 * Gathers a source item's audio and subtitle tracks into groups of like tracks, so they can be
 * picked by language and format rather than one track at a time. The constructor builds both
 * groupings as deferred queries and hands them, without video, to a stream container. The sorted
 * properties and the AllLanguages and AllSubtitles flags all read from the same descendants of the
 * source.
 */
using Ellemex.Recode.CommonContracts;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Recode.MediaInfo
{
    public class SelectedSettings
    {
        ICompressableItem _source;

        SimpleStreamContainer _streamContainer;

        IEnumerable<AudioStreamGroup> _groupedAudioStreams;

        IEnumerable<SubtitleStreamGroup> _groupedSubtitleStreams;

        public SelectedSettings(ICompressableItem Source)
        {
            _source=Source;
            CreateStreamGroups();
        }

        public bool AllLanguages
        {
            get
            {
                // True when no audio stream is disabled, which also holds when the source has no
                // audio streams at all.
                if(this._source!=null)
                    return this._source.Descendants().Where(v=>(v is IAudioStream)&&!v.Enabled).FirstOrDefault()==null;
                return false;
            }
        }

        public bool? AllSubtitles
        {
            get 
            {
                if(this._source!=null)
                {
                    var sts=this._source.Descendants().Where(v=>(v is ISubtitleStream)).Select(v=>(ISubtitleStream)v);
                    // Null means there are no subtitles to choose, as opposed to false, which
                    // means at least one subtitle is switched off.
                    if(!sts.Any())
                        return null;
                    return sts.Where(v=>!v.Enabled).FirstOrDefault()==null;
                }
                return null;
            }
        }

        public IStreamContainer StreamContainer
        {
            get
            {
                return _streamContainer;
            }
        }

        public IEnumerable<AudioStreamGroup> GroupedAudioStreams
        {
            get 
            {
                // The stored query is deferred, so each read runs the grouping again and builds
                // new group objects, distinct from those held by the stream container.
                return _groupedAudioStreams.OrderBy(x => x.Language).ThenBy(x => x.Format).ToList();
            }
        }

        public IEnumerable<SubtitleStreamGroup> GroupedSubtitleStreams
        {
            get
            {
                return _groupedSubtitleStreams.OrderBy(x=>x.Name).ToList();
            }
        }

        private void CreateStreamGroups()
        {
            // Tracks share a group only when format, language code, extension and channel count
            // are all equal, because anonymous types compare by every member. For example, two
            // English tracks of the same format, extension and channel count become one group,
            // while a third that differs only in channels gets its own.
            _groupedAudioStreams = _source.Descendants().Where(v => v is IAudioStream).GroupBy(v =>
                    new
                    {
                        Encoding = (v as IAudioStream).Format,
                        Language = (v as IAudioStream).TwoLetterLC,
                        Extension = (v as IAudioStream).Extension,
                        Channels = (v as IAudioStream).Channels
                    }
            ).Select(grp => new AudioStreamGroup(grp.ToList().Select(x => x as IAudioStream).ToList()));

            _groupedSubtitleStreams = _source.Descendants().Where(v => v is ISubtitleStream).GroupBy(v =>
                    new
                    {
                        Language = (v as ISubtitleStream).TwoLetterLC,
                        Extension = (v as ISubtitleStream).Extension
                    }
            ).Select(grp => new SubtitleStreamGroup(grp.ToList().Select(x => x as ISubtitleStream).ToList()));

            // The container copies both queries into lists, which runs them once at this point;
            // its video list stays null.
            _streamContainer = new SimpleStreamContainer(_groupedAudioStreams, _groupedSubtitleStreams, null);
        }
    }
}
