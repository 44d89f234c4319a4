using System;
using System.Windows.Markup;

namespace App.Views
{
    /// <summary>
    /// Provides all values of an enum type in markup.
    /// </summary>
    public sealed class EnumValuesExtension : MarkupExtension
    {
        private readonly Type _enumType;

        public EnumValuesExtension(Type enumType)
        {
            _enumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Throws ArgumentException when the type is not an enum, and ArgumentNullException
            // when it is null.
            return Enum.GetValues(_enumType);
        }
    }
}
