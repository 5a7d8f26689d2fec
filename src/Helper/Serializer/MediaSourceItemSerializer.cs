/*
 * Copies the per-item state of a media source into a job and back, matching items by UniqueId;
 * either call does nothing when the source or the job is null.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Helper.Serializer
{
    class MediaSourceItemSerializer
    {
        #region Public methods

        public static void Write(IMediaSource mediaSource, JobManager.RecodeJob job)
        {
            if (mediaSource != null && job != null)
            {
                foreach (var item in mediaSource.Descendants())
                {
                    // Audio streams with encoding value 2 or Unknown are switched off on the live
                    // item before it is passed to the factory and added to the job.
                    if (item is IAudioStream && (((IAudioStream)item).Format == (AudioEncoding)2 || ((IAudioStream)item).Format == AudioEncoding.Unknown))
                    {
                        item.Enabled = false;
                    }
                    job.AddJobMediaSourceItem(JobMediaSourceItemFactory.Create(item));
                }
            }
        }

        public static void Read(IMediaSource mediaSource, JobManager.RecodeJob job)
        {
            if (mediaSource != null && job != null)
            {
                foreach (var item in mediaSource.Descendants())
                {
                    // Items with no stored entry under their UniqueId are left as they are.
                    var jobMediaSourceItem = job.GetJobMediaSourceItem(item.UniqueId);
                    if (jobMediaSourceItem != null)
                    {
                        jobMediaSourceItem.Apply(item);
                    }
                }
            }
        }

        #endregion
    }
}
