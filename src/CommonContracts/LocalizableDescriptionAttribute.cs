// Marks an enum member with the string resource id of its display text; Helper.Extensions.GetLocalizedDescription
// loads the text once and keeps it in LocalizedDescription.
using System;

namespace Ellemex.Recode.CommonContracts
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LocalizableDescriptionAttribute : Attribute
    {
        public LocalizableDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        public string LocalizedDescription { get; set; }
    }
}
