/*
 * A XAML markup extension that turns an enum type, or a nullable enum type, into an array of
 * description/value pairs for binding to list controls. The constructor validates the type.
 * ProvideValue lists every enum value, each paired with its localized description.
 */
using System;
using System.Linq;
using System.Windows.Markup;

using Ellemex.Recode.Helper;

namespace Ellemex.Recode.ViewModels
{
    public class EnumerationExtension : MarkupExtension
    {
        public EnumerationExtension(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            // Assigning the same type again returns early. A nullable enum such as
            // AspectSelection? passes the check because its underlying type is tested, but the
            // nullable type itself is what gets stored. Any non-enum type throws
            // ArgumentException.
            private set
            {
                if (_enumType == value)
                    return;

                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The stored type is unwrapped again here, because Enum.GetValues rejects Nullable
            // types. A nullable enum therefore produces only the real enum members and no null
            // entry.
            var enumValues = Enum.GetValues(Nullable.GetUnderlyingType(EnumType) ?? EnumType);

            return
                (from object enumValue in enumValues
                 select new EnumerationMember
                 {
                     Description = ((System.Enum)enumValue).GetLocalizedDescription(),
                     Value = enumValue
                 }).ToArray();
        }

        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
        private Type _enumType;
    }
}
