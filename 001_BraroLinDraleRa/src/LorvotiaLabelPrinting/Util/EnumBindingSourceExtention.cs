/*
 * Supplies every value of an enum type to XAML as a binding source, via Enum.GetValues. The enum
 * type is checked once in the constructor, and ProvideValue ignores its service provider.
 */
using System;
using System.Windows.Markup;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util
{
    public class EnumBindingSourceExtention : MarkupExtension
    {
        public EnumBindingSourceExtention(Type enumType)
        {
            // A null or non-enum type fails here, when the markup is parsed, rather than later
            // inside GetValues.
            if (enumType == null || !enumType.IsEnum)
            {
                throw new Exception("EnumType must be not null and of type Enum");
            }

            this.EnumType = enumType;
        }

        public Type EnumType { get; private set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Enum.GetValues(this.EnumType);
        }
    }
}
