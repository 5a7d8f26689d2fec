/*
 * Looks up localized strings in the application's resources and returns the key itself when there
 * is no application or no such resource. A XAML markup extension calls the same loader, so markup
 * and code get the same text and placeholder substitutions.
 */
using System;
using System.Windows.Markup;
using System.Windows;

namespace Ellemex.Recode.Resources
{
    public static class StringLoader
    {
        public static string Load(string key)
        {
            Application app = Application.Current;
            if (app != null)
            {
                var value = app.TryFindResource(key);
                
                if (value != null)
                {
                    // For three keys, compared ignoring case, a placeholder token is replaced with
                    // fixed text. Every other resource is returned as is and must be a string,
                    // since it is cast.
                    if (string.Compare(key, "idsHDAudio", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                       string.Compare(key, "idsHDAudioPass", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return ((string)value).Replace("[HD_AUDIO]", "HD Audio");
                    }
                    else if (string.Compare(key, "idsAC3", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return ((string)value).Replace("[AC3]", "AC3");
                    }
                    else
                    {
                        return (string)value;
                    }
                }
                    
            }

            return key;

        }

    }


    public class StringExtension : MarkupExtension
    {
        public StringExtension()
        {
        }

        public StringExtension(object resourceKey)
        {
            ResourceKey = resourceKey;
        }

        [ConstructorArgument("resourceKey")]
        public object ResourceKey { get; set; }

        /// <summary>
        /// A null or non-string key gives an empty string rather than the key.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string key = ResourceKey as string;
            if (key != null)
            {
                

                return StringLoader.Load(key);

            }
            return string.Empty;
        }
    }
}
