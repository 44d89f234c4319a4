#nullable disable
using System;

namespace App.Views
{
    /// <summary>
    /// Provides the values of an enum type.
    /// </summary>
    public sealed class EnumValuesExtension : System.Windows.Markup.MarkupExtension
    {
        private readonly System.Type type;

        /// <summary>
        /// Instantiates a new enum extension.
        /// </summary>
        public EnumValuesExtension(System.Type t)
        {
            this.type = t;
        }

        /// <summary>
        /// Gets the resulting value, i.e. the enum values.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns the values sorted by their underlying value. It throws if the type is null
            // or not an enum.
            return Enum.GetValues(this.type);
        }
    }
}
