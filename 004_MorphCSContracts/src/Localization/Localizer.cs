using System;
using System.Collections.Concurrent;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Morph.CSContracts.Localization
{
    /// <summary>
    /// Turns a text or a resource name into the text to show. A text found among the loaded resources (or among
    /// the contracts library's own texts) is replaced by its translation; any other text is returned unchanged.
    /// </summary>
    public static class Localizer
    {
        private static readonly ConcurrentDictionary<string, string> texts = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The language the loaded resources are read for (English: the English texts).
        /// </summary>
        public static Language Language { get; set; } = Language.English;

        /// <summary>
        /// Adds the string resources embedded in the assembly (a later entry of the same name wins).
        /// </summary>
        public static void LoadResources(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }

            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                if (!resourceName.EndsWith(".resources", StringComparison.Ordinal))
                {
                    continue;
                }

                string baseName = resourceName.Substring(0, resourceName.Length - ".resources".Length);
                ResourceManager manager = new ResourceManager(baseName, assembly);
                ResourceSet set = manager.GetResourceSet(CultureInfo.GetCultureInfo("en"), true, true);
                if (set == null)
                {
                    continue;
                }

                foreach (DictionaryEntry entry in set)
                {
                    if (entry.Key is string key && entry.Value is string value)
                    {
                        texts[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Each text localized (the tags of an action type); null stays null.
        /// </summary>
        public static string[] Localize(string[] texts)
        {
            return texts == null ? null : Array.ConvertAll(texts, Localize);
        }

        public static string Localize(string text)
        {
            if (text == null)
            {
                return null;
            }

            if (texts.TryGetValue(text, out string localized))
            {
                return localized;
            }

            return Properties.Resources.GetString(text) ?? text;
        }

        /// <summary>
        /// The resources' entry under the key (see LocalizedStringMorph), or the key itself.
        /// </summary>
        public static string LocalizeString(string key)
        {
            return Localize(key);
        }

        /// <summary>
        /// Resource keys the desktop's file copy page localizes by name (LocalizeString): its texts and the names of
        /// its images. Each is its own key.
        /// </summary>
        public static class LocalizedStringMorph
        {
            public const string MultiDirectoryPathCount = nameof(MultiDirectoryPathCount);
            public const string MultipleConversions = nameof(MultipleConversions);
            public const string OneConversion = nameof(OneConversion);
            public const string files = nameof(files);
            public const string CopyFilesPreparationStatus = nameof(CopyFilesPreparationStatus);
        }

        // Hidden strings the report step's description reads (each the marker "_" + name; nothing is decoded).
        public const string St_01884 = "_St_01884";
        public const string St_01910 = "_St_01910";

        /// <summary>
        /// As Localize(text); the context (the object asking) does not change the result.
        /// </summary>
        public static string Localize(object context, string text)
        {
            return Localize(text);
        }

        /// <summary>
        /// As Localize(text); the type asking (TContext) does not change the result.
        /// </summary>
        public static string Localize<TContext>(string text)
        {
            return Localize(text);
        }

        /// <summary>
        /// As LocalizeDouble(key, defaultValue); the context (the window key asking) does not change the result.
        /// </summary>
        public static double LocalizeDouble(object context, string key, double defaultValue)
        {
            return LocalizeDouble(key, defaultValue);
        }

        /// <summary>
        /// A number given by the resources under key (read in the invariant culture), or defaultValue.
        /// </summary>
        public static double LocalizeDouble(string key, double defaultValue)
        {
            if (key != null && texts.TryGetValue(key, out string text)
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
