namespace Ellemex.Recode.Helper
{
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Defines a set of helper methods for the player.
    /// </summary>
    public static class PlayerExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Converts the specified value to an environment-specific value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>
        /// The string value corresponding to the current value.
        /// </returns>
        public static string ToPlatformString(this object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            DescriptionAttribute descriptionAttribute = null;

            if (value != null)
            {
                // Translation of DeviceEnvironment values which are bit flags.
                FieldInfo field = value.GetType().GetField(value.ToString());

                if (field != null)
                {
                    descriptionAttribute =
                        field.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as
                        DescriptionAttribute;
                }
            }

            if (descriptionAttribute == null)
            {
                return value.ToString();
            }

            return descriptionAttribute.Description;
        }

        #endregion
    }
}
