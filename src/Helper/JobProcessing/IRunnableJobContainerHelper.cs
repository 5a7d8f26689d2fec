/*
 * Sets a job container's Description text from a RecodeJobState, wrapping the loaded state string
 * in literal [BOLD] and [/BOLD] markers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Threading;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Logs;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Resources;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Encoding.BurnProject;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Helper.JobProcessing
{
    public static class IRunnableJobContainerHelper
    {
        public static void UpdateDescription(this IRunnableJobContainer job, RecodeJobState state)
        {
            switch (state)
            {
                case RecodeJobState.Encoding:
                    job.Description = LoadStringWithBold("idsJobStateEncoding");
                    return;
                case RecodeJobState.Done:
                // Done and Failed share one text. The number of failed jobs in the container is
                // appended only when nonzero; for example, 2 failed jobs add " - " plus
                // idsFailedFiles formatted with 2.
                case RecodeJobState.Failed:
                    job.Description = LoadStringWithBold("idsJobFinished");
                    int failedCount = job.Jobs.Where(j => j.State == RecodeJobState.Failed).Count();
                    if (failedCount > 0)
                    {
                        job.Description += " - " + string.Format(Resources.StringLoader.Load("idsFailedFiles"), failedCount);
                    }
                    return;
                case RecodeJobState.Paused:
                    job.Description = LoadStringWithBold("idsJobStatePaused");
                    return;
                case RecodeJobState.Stopped:
                    job.Description = LoadStringWithBold("idsJobStateStopped");
                    return;
                // Any other state clears the description to an empty string.
                default:
                    job.Description = string.Empty;
                    return;
            }
        }

        private static string LoadStringWithBold(string stringId)
        {
            return string.Format("{0}{1}{2}", "[BOLD]", Resources.StringLoader.Load(stringId), "[/BOLD]");
        }
    }
}
