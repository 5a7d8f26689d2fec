/*
 * Builds one-line text descriptions of jobs and exceptions for logging. The job methods format
 * title, type, state, paths, device and profile fields, and a null RecodeJob gives an empty
 * string. GetExceptionInfo and GetNestedExceptionInfo call each other to render an exception and
 * its whole inner-exception chain, including type, message, source, module, stack and any Data
 * entries.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Properties;
using System.Windows;
using Ellemex.Recode.UI.ViewModels;

namespace Ellemex.Recode.Helper.Logs
{
    public static class EncodingJobsLog
    {
        /// <summary>
        /// Produces "[PerfTest] Job:'title' mediaType state" for a job view model.
        /// </summary>
        public static string GetJobStateInfo(JobVMBase item)
        {
            StringBuilder info = new StringBuilder();
            info.AppendFormat("[PerfTest] Job:'{0}' {1} {2}",
                                item.Job.Title,
                                item.Job.MediaType,
                                item.State.ToString());
            return info.ToString();
        }

        public static string GetJobTargetAndSourceInfo(JobVMBase item)
        {
            StringBuilder info = new StringBuilder();
            info.AppendFormat("[PerfTest] Job:'{0}' Tgt:{1} SrcV:{2}",
                                item.Job.Title,
                                item.Job.TargetPath,
                                item.Job.MediaSourcePath);

            return info.ToString();
        }


        /// <summary>
        /// Reads the profile name, hardware acceleration and container, video and audio format IDs
        /// from CurrentBaseProfileInfo, so the job's device and that profile info must be set.
        /// </summary>
        public static string GetJobDeviceAndProfileInfo(MediaContentJobVM item)
        {
            StringBuilder info = new StringBuilder();
            //IF someone alter your format name here, please update  PttProxy -- LogStateInfo(string state)
            info.AppendFormat("Job:'{0}' D:{1} P:{2} HWA:{3}",
                                item.Job.Title,
                                item.Job.Device.Name,
                                item.CurrentBaseProfileInfo.ProfileName,
                                item.CurrentBaseProfileInfo.HardwareAcceleration.ToString());
            info.AppendFormat(" C:{0} V:{1} A:{2} [PerfTest]",
                                item.CurrentBaseProfileInfo.ContainerID.ID.ToString(),
                                item.CurrentBaseProfileInfo.VideoFormatID.ID.ToString(),
                                item.CurrentBaseProfileInfo.Audio.AudioFormatID.ID.ToString());

            return info.ToString();
        }


        public static string GetJobInfo(RecodeJob job)
        {
            if (null != job)
            {
                // Placeholder {5} puts the profile name right after MediaType although it is the
                // last argument; BaseProfile is dereferenced, so it must be set.
                return string.Format("Title: '{0}', MediaType: {1}, Profile: '{5}', GUID: {2}, Source path: '{3}', TargetPath: '{4}'",
                    job.Title, job.MediaType, job.GUID, job.MediaSourcePath, job.TargetPath, job.BaseProfile.ProfileName);
            }
            return string.Empty;
        }

        public static string GetJobBriefInfo(RecodeJob job)
        {
            if (null != job)
            {
                return string.Format("Title: '{0}', MediaType: {1}, GUID: {2}",
                    job.Title, job.MediaType, job.GUID);
            }
            return string.Empty;
        }

        public static string GetExceptionInfo(Exception ex)
        {
            return string.Format("An unhandled exception: {0}", GetNestedExceptionInfo(ex));
        }

        private static string GetExceptionDataInfo(Exception ex)
        {
            // Returns an empty string when the exception has no Data entries; otherwise returns a
            // "Data:" block with one "key: value" line per entry.
            if (null != ex && null != ex.Data && ex.Data.Count > 0)
            {
                string retVal = "\nData:\n";
                foreach (System.Collections.DictionaryEntry de in ex.Data)
                {
                    retVal += string.Format("{0}: {1}\n", de.Key, de.Value);
                }
                return retVal;
            }
            return string.Empty;
        }

        private static string GetNestedExceptionInfo(Exception ex)
        {
            // Ends the recursion: a null inner exception is rendered as "Not available".
            if (null == ex)
            {
                return "Not available";
            }
            // Module path of the method that threw, or "Not available" when TargetSite or its
            // module is missing.
            string module = (ex.TargetSite != null && ex.TargetSite.Module != null) ? ex.TargetSite.Module.FullyQualifiedName : "Not available";
            // Output starts with the exception type, then message, source, module, stack and data.
            // The inner exception goes back through GetExceptionInfo, so each nested level gets
            // its own "An unhandled exception:" prefix; for example, one inner exception yields
            // two prefixed sections ending in "Not available".
            return string.Format("{2}\nMessage: {0}\nSource: {1}\nModule: {4}\nStack:\n{3}{5}\n\nInner exception: {6}",
                ex.Message,
                ex.Source, 
                ex.GetType().ToString(),
                ex.StackTrace,
                module,
                GetExceptionDataInfo(ex),
                GetExceptionInfo(ex.InnerException));
        }

    }
}
