/*
 * Chooses the label for the combined start/pause button from the job stack's mode and its jobs.
 * values[0] must be a JobStackMode and values[1] is the RecodeJobStack. A running stack offers
 * "pause all". Otherwise the label is "resume" when any job is paused, or "start all" when none
 * is. Missing or wrong-typed inputs give an empty label.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Linq;
    using System.Windows.Data;
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.Helper.JobProcessing;
    using Ellemex.Recode.Resources;

    #endregion

    public class StartPauseModeToStringConverter : IMultiValueConverter
    {
        #region IMultiValueConverter implementation

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Guards against the multi-binding delivering too few values or an unset mode, which
            // happens before bindings resolve.
            if (values == null || values.Length < 2 || !(values[0] is JobStackMode))
            {
                return string.Empty;
            }

            if ((JobStackMode)values[0] == JobStackMode.Running)
            {
                return StringLoader.Load("idsPauseAllJobs");
            }

            var stack = values[1] as RecodeJobStack;
            // Flattens every stack item's jobs. If the stack is missing, it counts as having no
            // paused jobs, so the label falls back to "start all".
            var anyPausedJobs = stack != null && stack.Items.SelectMany(j => j.Jobs).Any(i => i.State == RecodeJobState.Paused);
            return anyPausedJobs ? StringLoader.Load("idsResumeEncoding") : StringLoader.Load("idsStartAllJobs");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
