/*
 * Multi-binding converter that decides whether the target list for a selected output target is
 * available, and returns a bool. Only when values[0] is a Target whose ID is DISC does it look
 * further. It then follows values[1] as the settings control, to its DataContext as a rip job list
 * view model, to that list's job view model, and returns the job's IsBurnToDiscAvailable. Every
 * broken link in that chain, and every other target, yields true.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Windows;
    using System.Windows.Data;
    using Ellemex.Recode.CommonContracts.Encoding;
    using Ellemex.Recode.Controls;
    using Ellemex.Recode.ViewModels;

    #endregion

    public class RecorderToTargetListVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter implementation

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast makes a missing or wrong-typed first value fall through to true rather
            // than throw.
            var target = values[0] as Target;

            // if current target is Rip to Disc
            if (target != null && target.ID == TargetType.DISC)
            {
                // values[1] is only read for disc targets, so other targets need no second binding
                // value.
                var control = values[1] as GlobalOutputSettingsControl;
                if (control != null && control.DataContext != null)
                {
                    var listVM = control.DataContext as RipDvdJobListVM;

                    if (listVM != null)
                    {
                        var rd2dJobVM = listVM.JobViewModel as RipDvdJobVM;
                        if (rd2dJobVM != null)
                        {
                            return rd2dJobVM.IsBurnToDiscAvailable;
                        }
                    }
                }
            }
            // Defaults to true, so targets other than disc always keep the list enabled.
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
