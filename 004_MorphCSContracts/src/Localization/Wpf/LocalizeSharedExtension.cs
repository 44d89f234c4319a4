using System;
using System.Windows;
using System.Windows.Markup;

namespace Morph.CSContracts.Localization.Wpf
{
    /// <summary>
    /// Markup extension which uses the shared (common for all assemblies) localization identifier.
    /// </summary>
    public class LocalizeSharedExtension : LocalizeExtensionBase
    {
        /// <summary>
        /// Initializes new instance of <see cref="LocalizeSharedExtension"/>.
        /// </summary>
        public LocalizeSharedExtension()
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="LocalizeSharedExtension"/>.
        /// </summary>
        /// <param name="key">
        /// Localization key.
        /// </param>
        public LocalizeSharedExtension(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Provides localized string value.
        /// </summary>
        /// <param name="provider">
        /// <see cref="IServiceProvider"/> object.
        /// </param>
        /// <returns>
        /// Localized string value.
        /// </returns>
        public override object ProvideValue(IServiceProvider provider)
        {
            // The service provider is not used. The same key always goes through Localizer,
            // regardless of the target object or property.
            return Localizer.Localize(Key);
        }
    }
}
