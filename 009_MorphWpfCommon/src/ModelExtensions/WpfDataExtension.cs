/*
 * Lets XAML bind a target property to one entry of a bound model's extension data. The markup
 * extension builds a one-way binding to the data context's WpfExtensionData property, and a
 * private converter picks the object stored under the extension's key.
 */
namespace Morph.Wpf.Common.ModelExtensions
{
    using Morph.CSContracts.WpfWrapper;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class WpfDataExtension : MarkupExtension
    {
        public WpfDataExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        /// <summary>
        /// Key is read here and copied into the converter, so changing Key after the binding is
        /// created does not affect that binding.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Binding binding = new Binding(nameof(IWpfBoundModel.WpfExtensionData));
            binding.Converter = new Converter(Key);
            binding.Mode = BindingMode.OneWay;

            return binding.ProvideValue(serviceProvider);
        }

        private sealed class Converter : IValueConverter
        {
            public Converter(string key)
            {
                this.key = key;
            }

            private readonly string key;

            /// <summary>
            /// The target receives null when the bound value is not WpfExtensionData or holds
            /// nothing under the key.
            /// </summary>
            public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            {
                if (value is WpfExtensionData wpfExtension)
                {
                    if (wpfExtension.WpfObjects.TryGetValue(key, out object? wpfObject))
                    {
                        return wpfObject;
                    }
                }

                return null;
            }

            public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            {
                // Tek yönlü binding için ConvertBack gerekli değil
                return null;
            }
        }
    }
}
