using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using CC = Ellemex.Recode.CommonContracts;
using RecodeJobState = Ellemex.Recode.CommonContracts.RecodeJobState;

namespace Ellemex.Recode.ValueConverters
{
    /// <summary>
    /// Converters a CC.RecodeJobState and certain information to a readable string
    /// </summary>
    public class JobStateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="values">The values produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var jobState = (RecodeJobState)values[0];

            switch (jobState)
            {
                case RecodeJobState.Draft:
                    return StringLoader.Load("idsJobStateInQueue");
                case RecodeJobState.Done:
                    return StringLoader.Load("idsJobStateDone");
                case RecodeJobState.InProgress:
                    var jobStateText = (string)values[1];
                    if (string.IsNullOrEmpty(jobStateText) == false)
                        return jobStateText;
                    return StringLoader.Load("idsJobStateInProgress");
                case RecodeJobState.Paused:
                    return StringLoader.Load("idsJobStatePaused");
                case RecodeJobState.Failed:
                    return StringLoader.Load("idsJobStateFailed");
                case RecodeJobState.Draft2:
                    return StringLoader.Load("idsJobStateDraft");
                case RecodeJobState.Stopped:
                    return StringLoader.Load("idsJobStateStopped");
                case RecodeJobState.General:
                    return StringLoader.Load("idsJobStateInQueue");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
