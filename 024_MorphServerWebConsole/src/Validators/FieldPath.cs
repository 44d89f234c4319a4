namespace Morph.Server.WebConsole.Validators
{
    using System;
    using System.Linq;


    /// <summary>
    /// Builds <c>system.data</c> FieldError keys in one canonical form.
    ///
    /// <para>Keys are camelCase dot-paths, with a <c>$</c> segment followed by the
    /// element index for list items.</para>
    /// </summary>
    internal static class FieldPath
    {
        /// <summary>Joins segments, camel-casing the first letter of each (leaf DTO
        /// property names are PascalCase; UI model keys are camelCase).</summary>
        public static string Of(params string[] segments)
        {
            // Each segment is camel-cased on its own, so Of("ModeConfigurations", "MorphProject")
            // yields "modeConfigurations.morphProject".
            return string.Join(".", segments.Select(Camel));
        }

        /// <summary>e.g. <c>Item("modeConfigurations.morphProject.parameters", 2,
        /// "name")</c> → <c>"modeConfigurations.morphProject.parameters.$2.name"</c>.</summary>
        public static string Item(string listPath, int index)
        {
            // The list path is used as given and is not camel-cased, so callers pass a path
            // already built by Of.
            return $"{listPath}.${index}";
        }

        public static string Item(string listPath, int index, string member)
        {
            // Only the member is camel-cased: Item("a.b", 2, "Name") gives "a.b.$2.name".
            return $"{listPath}.${index}.{Camel(member)}";
        }

        private static string Camel(string segment)
        {
            // Null, empty and already-lowercase segments come back unchanged.
            if (string.IsNullOrEmpty(segment) || char.IsLower(segment[0]))
            {
                return segment;
            }

            // Only the first character is lowered, so "UserId" becomes "userId" and "URL" becomes
            // "uRL".
            return char.ToLowerInvariant(segment[0]) + segment.Substring(1);
        }
    }
}
