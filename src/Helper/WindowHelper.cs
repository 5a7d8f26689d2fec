/*
 * Defines the attached Boolean property AllowsTransparencyOnXP, with the static getter and setter
 * that WPF and XAML use to read and write it on any DependencyObject.
 */
using System;
using System.Windows;

namespace Ellemex.Recode.Helper
{
    public static class WindowHelper
    {
        #region AllowsTransparencyOnXP
        public static Boolean GetAllowsTransparencyOnXP(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (Boolean)target.GetValue(AllowsTransparencyOnXPProperty);
        }

        public static void SetAllowsTransparencyOnXP(DependencyObject target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(AllowsTransparencyOnXPProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so a target that was never set reads false; both accessors
        /// throw ArgumentNullException for a null target.
        /// </summary>
        public static readonly DependencyProperty AllowsTransparencyOnXPProperty = DependencyProperty.RegisterAttached("AllowsTransparencyOnXP", typeof(Boolean), typeof(WindowHelper));
        #endregion
    }
}
