/*
 * Markup extension that hands XAML every value of the given enum type, as Enum.GetValues returns
 * them.
 */
using System;
using System.Windows.Markup;

namespace Views;

public sealed class EnumValuesExtension : MarkupExtension
{
    private readonly Type enumType;

    public EnumValuesExtension(Type enumType)
    {
        this.enumType = enumType;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Enum.GetValues(this.enumType);
    }
}
