/*
 * Picks the plural form of a resource string for a number. On first use, one plural provider is
 * chosen from the culture named by the resource manager's "culture" entry, or else the current UI
 * culture, and it is cached in a static field for all later calls. The provider classifies the
 * number, and the matching suffix is appended to the key. Lookups that fail or find nothing give
 * an empty string.
 */
namespace Morph.CSContracts.PluralProvider
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Helper class for assessing plural of a language.
    /// </summary>
    public static class PluralHelper
    {
        private static IPluralProvider _pluralChooser;
        private static object sync = new object();

        /// <summary>
        /// Gets the plural.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="key">The key.</param>
        /// <param name="number">The number.</param>
        public static string GetPlural(this ResourceManager resource, string key, decimal number)
        {
            // Double-checked initialisation: the unlocked test skips the lock once a provider
            // exists, and the test inside the lock stops two threads from both creating one. The
            // first resource manager passed in decides the culture for every later call, whatever
            // resource those calls use.
            if (_pluralChooser == null)
            {
                // Initialize.
                CultureInfo culture = null;
                lock (sync)
                {
                    if (_pluralChooser == null)
                    {
                        // An empty or missing culture entry, or a name that CultureInfo rejects,
                        // falls back to the current UI culture.
                        var cultureName = resource.GetString("culture");
                        if (!string.IsNullOrEmpty(cultureName))
                        {
                            try
                            {
                                culture = new CultureInfo(cultureName);
                            }
                            catch
                            {
                                culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            }
                        }
                        else
                        {
                            culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        }

                        _pluralChooser = GetPluralChooser(culture);
                    }
                }
            }
            string result = null;
            // Example: with key Items and a provider that returns ONE, the string looked up is
            // ItemsONE.
            var type = _pluralChooser.ComputePlural(number);
            try
            {
                // Any exception from the lookup is swallowed, and a type outside the six cases
                // leaves result null; both end as an empty string below.
                switch (type)
                {
                    case PluralTypeEnum.ZERO:
                        result = resource.GetString(key + "ZERO");
                        break;
                    case PluralTypeEnum.ONE:
                        result = resource.GetString(key + "ONE");
                        break;
                    case PluralTypeEnum.OTHER:
                        result = resource.GetString(key + "OTHER");
                        break;
                    case PluralTypeEnum.TWO:
                        result = resource.GetString(key + "TWO");
                        break;
                    case PluralTypeEnum.FEW:
                        result = resource.GetString(key + "FEW");
                        break;
                    case PluralTypeEnum.MANY:
                        result = resource.GetString(key + "MANY");
                        break;
                }
            }
            catch
            {
            }

            return result ?? string.Empty;
        }

        /// <summary>
        /// Gets the plural chooser.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public static IPluralProvider GetPluralChooser(CultureInfo culture)
        {
            // Only the two-letter language decides, so every regional variant of Danish or French
            // gets the same provider; all other languages get OtherProvider.
            string twoLetter = culture.TwoLetterISOLanguageName;
            switch (twoLetter)
            {
                case "da":
                    return new OnlyOneProvider();
                case "fr":
                    return new ZeroToTwoExcludedProvider();
            }

            return new OtherProvider();
        }
    }
}
