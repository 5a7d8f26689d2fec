// Builds the timeline of one or more jobs' sources (in job order, with their trim, crop and rotation)
// in the video format of a target or of the first source, keeps its XML form, and hands the timeline
// to a timeline transcoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Ellemex.Recode.ViewModels;
using NEE;
using NMTTranscoderLib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public class FileTranscodingTimelineBuilder
    {
        private const string TimelineSourceConfiguratorId = "NMT.Configurator.Source.Timeline";

        private readonly List<MediaContentJobVM> _jobs = new List<MediaContentJobVM>();
        private TargetReference _target;
        private NeTimeline _timeline;

        public string TimelineXmlData { get; private set; }

        public void AddMediaSource(MediaContentJobVM job, TargetReference target)
        {
            if (job != null)
            {
                _jobs.Add(job);
            }
            if (target != null)
            {
                _target = target;
            }
            _timeline = null;
        }

        public void BuildTimeline()
        {
            _timeline = NVTimelineHelper.Create(_jobs, MovieProjectHelper.CreateVideoFormat(_jobs, _target));

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".timeline.xml");
            try
            {
                _timeline.StoreToXml(file);
                TimelineXmlData = File.ReadAllText(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Makes the timeline (built now if need be) the source of the transcoder.
        /// </summary>
        public void AttachToTranscoder(INMTranscoder transcoder)
        {
            if (_timeline == null)
            {
                BuildTimeline();
            }

            INMTranscoderSource source = transcoder.GetTranscoderSource();
            var configurator = (INMTranscoderConfiguratorSourceTimeline)source.GetSourceConfigurator(TimelineSourceConfiguratorId);
            configurator.Timeline = _timeline;
            if (Marshal.IsComObject(source))
            {
                Marshal.ReleaseComObject(source);
            }
        }
    }
}
