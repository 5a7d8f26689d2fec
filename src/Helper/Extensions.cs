/*
 * Small helpers used across the UI. Enum values are turned into display text through their
 * description attributes, and WPF elements are mapped to their native window handle. An
 * application's window list can be searched for the window the user is working in.
 * FindActiveWindow builds on IsWindowEnabled, which builds on GetHandle, so a window with no
 * HwndSource yet reaches the native check with a zero handle.
 */
namespace Ellemex.Recode.Helper
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;
    using Ellemex.Recode.CommonContracts;
    using Ellemex.Recode.Resources;
    using Ellemex.Recode.Utilities;

    public static class Extensions
    {
        /// <summary>
        /// Disposes and nulls.
        /// </summary>
        /// <param name="disposable">The disposable.</param>
        public static void DisposeAndNull(ref IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
                disposable = null;
            }
        }

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        /// <param name="enumObj">The enum obj.</param>
        public static string GetLocalizedDescription(this Enum enumObj)
        {
            // The field is looked up by the value's name. A number outside the enum, or a flags
            // combination that prints as "A, B", has no such field and falls back to its ToString
            // text.
            var fieldInfo = enumObj.GetType().GetField(enumObj.ToString());

            if (fieldInfo == null)
            {
                return enumObj.ToString();
            }

            var attribArray = fieldInfo.GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }

            // Attributes are checked in the order reflection returns them, and the first usable
            // one wins. A LocalizableDescriptionAttribute always returns its text. A
            // DescriptionAttribute with an empty description is passed over, and the search
            // continues.
            foreach (var attr in attribArray)
            {
                if (attr is LocalizableDescriptionAttribute)
                {
                    var attribute = attr as LocalizableDescriptionAttribute;

                    // localize all attributes only once
                    if (string.IsNullOrEmpty(attribute.LocalizedDescription))
                    {
                        // Description is used as the resource key handed to StringLoader.
                        attribute.LocalizedDescription = StringLoader.Load(attribute.Description);
                    }

                    return attribute.LocalizedDescription;
                }

                if (attr is System.ComponentModel.DescriptionAttribute)
                {
                    var attribute = attr as System.ComponentModel.DescriptionAttribute;
                    if (!string.IsNullOrEmpty(attribute.Description))
                    {
                        return attribute.Description;
                    }
                }
            }

            return enumObj.ToString();
        }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <param name="window">The window.</param>
        public static IntPtr GetHandle(this System.Windows.DependencyObject window)
        {
            if (window != null)
            {
                // An element that is not yet shown, or that lies outside any HwndSource, has no
                // source here and yields IntPtr.Zero.
                var hwndSource = (PresentationSource.FromDependencyObject(window)) as HwndSource;
                if (hwndSource != null)
                {
                    return hwndSource.Handle;
                }
            }

            return IntPtr.Zero;
        }   

        /// <summary>
        /// For dispose check, pops up error dialog with error report.
        /// </summary>
        /// <param name="value">IDisposable object that is not disposed</param>
        public static void ObjectNotDisposedError(this IDisposable value)
        {
            // Only a null argument is rejected.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var mainWindow = Application.Current;
            if (mainWindow != null)
            {
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "Undisposed object ({0})", value.GetType().Name);
                mainWindow.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                    }));
            }
        }

        /// <summary>
        /// Determines whether a window is enabled.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>
        /// true if the window is enabled; otherwise, false.
        /// </returns>
        public static bool IsWindowEnabled(this Window window)
        {
            return NativeMethods.IsWindowEnabled(window.GetHandle());
        }

        /// <summary>
        /// Attempts to find the active window from an application.
        /// </summary>
        /// <param name="self">The application.</param>
        /// <returns>The active window; null if it cant be determined.</returns>
        public static Window FindActiveWindow(this Application self)
        {
            if (self != null)
            {
                // Starts from the first window, in Application.Windows order, that is loaded,
                // visible and enabled.
                var candidate =
                    self.Windows.OfType<Window>().Where(window => window.IsLoaded && window.IsVisible && window.IsWindowEnabled()).
                        FirstOrDefault();
                // Climbs the owner chain for as long as the owner is itself enabled and visible. A
                // modal dialog disables its owner, so with a dialog open the climb stops at the
                // dialog; an enabled modeless child leads up to its owner. The loop ends only
                // through the return, because candidate is only reassigned to a non-null owner.
                while (candidate != null)
                {
                    var ownerWindow = candidate.Owner;
                    if (ownerWindow == null || !ownerWindow.IsWindowEnabled() || !ownerWindow.IsVisible)
                    {
                        return candidate;
                    }

                    candidate = ownerWindow;
                }

                return self.Windows.OfType<Window>().Where(window => window.IsLoaded && window.IsVisible && window.IsWindowEnabled()).
                    OrderByDescending(window => window.OwnedWindows.Count).FirstOrDefault();
            }

            return null;
        }
    }
}
