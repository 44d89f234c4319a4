using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Renmerix.FSContracts
{
    public static class Sanitizer
    {
        // Regexp for identifiers that might already have a number at the end.
        public static Regex regexp { get; } = new Regex(@"^(.+) \(([0-9]+)\)$");

        /// <summary>Replaces all of the characters in stopChars, and all control characters except tab, with replaceChar.
        /// 
        /// If the name is empty it is returned unchanged.
        /// </summary>
        /// <param name="stopChars">The characters to replace.</param>
        /// <param name="replaceChar">The character to replace them with.</param>
        /// <param name="maxLen">The maximum length of the result.</param>
        /// <param name="name">The name to sanitize.  Will be truncated to maxLen characters.</param>
        /// <returns>A sanitized string.</returns>
        public static string sanitizeName(char[] stopChars, string replaceChar, int maxLen, string name)
        {
            // A null name throws NullReferenceException here, before any sanitizing happens.
            if (name.Length == 0) { return name; }

            else
            {
                return internal_sanitization_logic(stopChars, replaceChar, maxLen, name);
            }
        }

        internal static string internal_sanitization_logic(char[] namesToSanitize, string replaceChar, int maxLength, string desiredName)
        {
            int maxIndex = 0;

            // maxIndex is the last index that is kept. When maxLength is 0, maxIndex becomes -1
            // and the loop does not run, so the result is empty.
            if (desiredName.Length > maxLength)
            {
                maxIndex = maxLength - 1;
            }
            else
            {
                maxIndex = desiredName.Length - 1;
            }

            int i;

            StringBuilder sb = new StringBuilder();

            var nameChars = desiredName.ToCharArray();

            for (i = 0; i < maxIndex + 1; i++)
            {

                var c = nameChars[i];

                var charCode = (int)c;

                if (namesToSanitize == null) { throw new ArgumentNullException(nameof(namesToSanitize)); }

                var shouldSkip = false;

                var j = 0;

                while (shouldSkip == false && j < namesToSanitize.Length)
                {
                    shouldSkip = c == namesToSanitize[j];

                    j++;
                }

                // Only code points 0 to 31, except tab (9), count as control characters here. DEL
                // (127) and Unicode control characters above 31 are kept.
                var isCharCodeControlChar = charCode >= 0 && charCode <= 31 && charCode != 9 ? true : false;

                if (shouldSkip || isCharCodeControlChar)
                {
                    // replaceChar is a string, so each replaced character can grow the result.
                    // "__" would double each replaced character, and the output can then go past
                    // maxLength.
                    sb.Append(replaceChar);
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>Sanitize a new column.
        /// 
        /// Remove all square brackets, replace new lines with space, then replace non-printable characters with underscore.
        /// </summary>
        /// <param name="originalName">The name to sanitize.  Will be truncated to 1024 characters.</param>
        /// <returns>A sanitized string.</returns>
        public static string sanitizeColumnName(string originalName)
        {
            var nameText = string.Equals(originalName, null) ? string.Empty : originalName;

            // Brackets are removed before the whitespace check and the trim, so "[ ]" becomes a
            // blank name and falls through to "_". Newlines become spaces first, so Trim can strip
            // them at the ends.
            var name = nameText.Replace("[", "").Replace("]", "").Replace('\n', ' ').Replace('\r', ' ');

            if (string.IsNullOrWhiteSpace(name))
            {
                return "_";
            }
            else
            {
                var trimmedName = name.Trim();
                // The stop characters never occur by this point because brackets were already
                // removed. In practice this call only truncates to 1024 characters and replaces
                // the remaining control characters with "_".
                var desiredName = sanitizeName(new[] { '[', ']' }, "_", 1024, trimmedName);
                return desiredName;
            }
        }

        public static bool isCleanName(string name)
        {
            // A name is clean when sanitizing leaves it unchanged. Null is never clean, because it
            // becomes "_".
            return string.Equals(name, sanitizeColumnName(name));
        }

        /// <summary>
        /// This function adds or updates the max number given to append to the base name argument.  It then checks to see if the new name is already 
        /// in the unique names.
        /// </summary>
        public static string deduplicateName(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpMap<string, int>> baseNames, Microsoft.FSharp.Collections.FSharpSet<string> uniqueNames, string desiredName)
        {
            int num;

            var mc = regexp.Matches(desiredName);

            var match = mc.Count == 0 ? Match.Empty : mc[0];

            var gc = match.Groups;

            Tuple<string, int> item;

            // With no match, Match.Empty has only its whole-match group, so Count is 1 and the
            // name is used unchanged as the base. A trailing " (n)" splits the name, for example
            // "Sales (4)" gives base "Sales" and number 4.
            int parsed;
            if (gc.Count == 3 && int.TryParse(gc[2].Value, out parsed))
            {
                // Digits that exceed int.MaxValue, for example "x (99999999999)", do not parse,
                // so the whole name is then used as the base.
                item = new Tuple<string, int>(match.Groups[1].Value, parsed);
            }
            else
            {
                item = new Tuple<string, int>(desiredName, 1);
            }

            num = item.Item2;

            string bn = item.Item1;

            string name = desiredName;

            // A stored counter for this base overrides the number parsed from the name. So after
            // "A (2)" has been issued, the next "A" duplicate starts searching from 2 and gets "A
            // (3)" without having to test "A (2)" again.
            var suggestedNextInt = Microsoft.FSharp.Collections.MapModule.TryFind(bn, baseNames.contents);

            num = suggestedNextInt == null ? num : suggestedNextInt.Value;

            // The loop runs at least once for callers that only pass names already in uniqueNames.
            // Each step is compared against the set only, so the candidate after the current num
            // is the one returned.
            while (uniqueNames.Contains(name))
            {
                num = num + 1;
                name = bn + " (" + num.ToString() + ")";
            }

            // The map holds the last number issued for each base. It is shared across calls
            // through the FSharpRef, so it must be created once per batch.
            baseNames.contents = baseNames.contents.Add(bn, num);

            return name;
        }

        /// <summary>Sanitize a collection of field names.
        /// This involves sanitizing the name of each field individually, then checking if there are any duplicates.
        /// If two columns have the same name the second name will have " (x)" appended, where "x" is the lowest integer that produces a unique column.
        /// For example, ("Column 1", "Column 2", "Column 3", "Column 1") becomes ("Column 1", "Column 2", "Column 3", "Column 1 (2)")
        /// </summary>
        /// <param name="fields">The collection of fields to sanitize.</param>
        /// <returns>A collection of sanitized fields with the same length as the input collection.</returns>
        public static Field[] sanitizeFieldNames(Field[] fields)
        {
            var sanitizedNames = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>>(Microsoft.FSharp.Collections.SetModule.Empty<string>());

            var desiredBaseNames = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpMap<string, int>>(Microsoft.FSharp.Collections.MapModule.Empty<string, int>());

            if (fields == null) { throw new ArgumentNullException(nameof(fields)); }

            // Pass 1 keeps names that are already clean and not yet seen, and reserves them in
            // sanitizedNames. Because of this, a clean name keeps its spelling even when a dirty
            // name earlier in the array cleans to the same text; the dirty one gets the suffix
            // instead.
            var alreadySanitized = Microsoft.FSharp.Core.FSharpFunc<Field, Tuple<Field, bool, bool>>.FromConverter(
                (Field item) =>
                {
                    var originalName = item.name;

                    var alreadyClean = string.Equals(originalName, Sanitizer.sanitizeColumnName(originalName));

                    // This checks the raw name, so a dirty name that repeats an earlier clean name
                    // is also recorded as not unique. Pass 2 still cleans it and recomputes
                    // uniqueness for it.
                    var isUnique = !sanitizedNames.contents.Contains(item.name);

                    if (alreadyClean && isUnique)
                    {
                        sanitizedNames.contents = sanitizedNames.contents.Add(item.name);
                    }

                    return new Tuple<Field, bool, bool>(item, isUnique, alreadyClean);
                }
            );

            // Each ArrayModule.Map call runs over the whole array before the next pass starts.
            // That order matters: every clean name is reserved before any dirty name is cleaned,
            // and every first-seen cleaned name is reserved before deduplication picks suffixes.
            var alreadySanitizedFields = Microsoft.FSharp.Collections.ArrayModule.Map(alreadySanitized, fields);

            var mapper = Microsoft.FSharp.Core.FSharpFunc<Tuple<Field, bool, bool>, Tuple<Field, bool>>.FromConverter(
                (Tuple<Field, bool, bool> item) =>
                {
                    var unique = item.Item2;

                    var alreadyClean = item.Item3;

                    if (alreadyClean)
                    {
                        return new Tuple<Field, bool>(item.Item1, unique);
                    }
                    else
                    {
                        var originalName = item.Item1.name;

                        var desiredName = Sanitizer.sanitizeColumnName(originalName);

                        var nameIsUnique = !sanitizedNames.contents.Contains(desiredName);

                        if (nameIsUnique)
                        {
                            sanitizedNames.contents = sanitizedNames.contents.Add(desiredName);
                        }

                        // A cleaned name that collides keeps its cleaned text with the flag false,
                        // and pass 3 then adds a suffix to it.
                        return new Tuple<Field, bool>(new Field(desiredName, item.Item1.column, item.Item1.column_id), nameIsUnique);
                    }
                }
            );

            var makeSanitized = Microsoft.FSharp.Collections.ArrayModule.Map(mapper, alreadySanitizedFields);

            // Deduplicate names that are not unique.

            var mapper2 = Microsoft.FSharp.Core.FSharpFunc<Tuple<Field, bool>, Field>.FromConverter(
                (Tuple<Field, bool> item) =>
                {
                    if (item.Item2)
                    {
                        return item.Item1;
                    }
                    else
                    {
                        var asBase = item.Item1.name;

                        // The set is read again here for each field, but names this call produces
                        // are never added to it. Uniqueness among generated names comes only from
                        // the counter that deduplicateName keeps per base in desiredBaseNames.
                        var addressed = deduplicateName(desiredBaseNames, sanitizedNames.contents, asBase);

                        return new Field(addressed, item.Item1.column, item.Item1.column_id);
                    }
                }
            );

            var result = Microsoft.FSharp.Collections.ArrayModule.Map(mapper2, makeSanitized);

            return result;
        }

        /// <summary>Sanitize a collection of field names.
        /// This involves sanitizing the name of each field individually, then checking if there are any duplicates.
        /// If two columns have the same name the second name will have " (x)" appended, where "x" is the lowest integer that produces a unique column.
        /// For example, ("Column 1", "Column 2", "Column 3", "Column 1") becomes ("Column 1", "Column 2", "Column 3", "Column 1 (2)")
        /// </summary>
        /// <param name="names">The collection of strings to sanitize.</param>
        /// <returns>A collection of sanitized strings with the same length as the input collection.</returns>
        public static IEnumerable<string> sanitizeColumnNames(IEnumerable<string> names)
        {
            var sanitizedNames = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpSet<string>>(Microsoft.FSharp.Collections.SetModule.Empty<string>());

            var desiredBaseNames = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpMap<string, int>>(Microsoft.FSharp.Collections.MapModule.Empty<string, int>());

            // ArrayModule.OfSeq throws on a null names argument, so the null check after it is not
            // reached in that case.
            var enumerated = Microsoft.FSharp.Collections.ArrayModule.OfSeq(names);

            if (enumerated == null) { throw new ArgumentNullException(nameof(enumerated)); }

            var alreadySanitized = Microsoft.FSharp.Core.FSharpFunc<string, Tuple<string, bool, bool>>.FromConverter(
                (string item) =>
                {
                    var alreadyClean = string.Equals(item, Sanitizer.sanitizeColumnName(item));

                    var isUnique = !sanitizedNames.contents.Contains(item);

                    if (alreadyClean && isUnique)
                    {
                        sanitizedNames.contents = sanitizedNames.contents.Add(item);
                    }

                    return new Tuple<string, bool, bool>(item, isUnique, alreadyClean);
                }
            );

            var alreadySanitizedFields = Microsoft.FSharp.Collections.ArrayModule.Map(alreadySanitized, enumerated);

            var mapper = Microsoft.FSharp.Core.FSharpFunc<Tuple<string, bool, bool>, Tuple<string, bool>>.FromConverter(
                (Tuple<string, bool, bool> item) =>
                {
                    var unique = item.Item2;

                    var alreadyClean = item.Item3;

                    if (alreadyClean)
                    {
                        return new Tuple<string, bool>(item.Item1, unique);
                    }
                    else
                    {
                        var originalName = item.Item1;

                        var desiredName = Sanitizer.sanitizeColumnName(originalName);

                        var nameIsUnique = !sanitizedNames.contents.Contains(desiredName);

                        if (nameIsUnique)
                        {
                            sanitizedNames.contents = sanitizedNames.contents.Add(desiredName);
                        }

                        return new Tuple<string, bool>(desiredName, nameIsUnique);
                    }
                }
            );

            var makeSanitized = Microsoft.FSharp.Collections.ArrayModule.Map(mapper, alreadySanitizedFields);

            // Deduplicate names that are not unique.

            var mapper2 = Microsoft.FSharp.Core.FSharpFunc<Tuple<string, bool>, string>.FromConverter(
                (Tuple<string, bool> item) =>
                {
                    if (item.Item2)
                    {
                        return item.Item1;
                    }
                    else
                    {
                        var addressed = deduplicateName(desiredBaseNames, sanitizedNames.contents, item.Item1);

                        return addressed;
                    }
                }
            );

            var result = Microsoft.FSharp.Collections.ArrayModule.Map(mapper2, makeSanitized);
            
            return Microsoft.FSharp.Collections.ArrayModule.ToSeq(result);
        }

        /// <summary>This function adds or updates the max number given to append to the base name argument.  
        /// It then checks to see if the new name is already in the unique names.
        /// This is the filename version that implements a case insensitive version of the deduplicate name function above.
        /// </summary>
        internal static string deduplicateNameForFile(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpMap<string, int>> baseNames, Microsoft.FSharp.Collections.FSharpSet<string> uniqueNames, string fileName)
        {
            int num;

            // Only the part before the last dot is checked for a " (n)" suffix. For example, "data
            // (2).tar.gz" has base "data (2).tar" and extension ".gz", so no suffix is found and
            // the number starts at 1.
            var baseName = Path.GetFileNameWithoutExtension(fileName);

            var extension = Path.GetExtension(fileName);

            var mc = regexp.Matches(baseName);

            var match = mc.Count == 0 ? Match.Empty : mc[0];

            var gc = match.Groups;

            Tuple<string, int> item;

            int parsed;
            if (gc.Count == 3 && int.TryParse(gc[2].Value, out parsed))
            {
                item = new Tuple<string, int>(match.Groups[1].Value, parsed);
            }
            else
            {
                item = new Tuple<string, int>(baseName, 1);
            }

            num = item.Item2;

            string bn = item.Item1;

            string name = fileName;

            // The counter key is case-insensitive and includes the extension. "Report.csv" and
            // "report.CSV" therefore share one counter, while "report.txt" has its own.
            var suggestionKey = bn.ToLower() + extension.ToLower();

            var suggestedNextInt = Microsoft.FSharp.Collections.MapModule.TryFind(suggestionKey, baseNames.contents);

            num = suggestedNextInt == null ? num : suggestedNextInt.Value;

            // uniqueNames holds lowercase entries, so the candidate is lowercased before the
            // lookup. The returned name keeps the casing of the input base and extension.
            while (uniqueNames.Contains(name.ToLower()))
            {
                num = num + 1;
                name = bn + " (" + num.ToString() + ")" + extension;
            }

            baseNames.contents = baseNames.contents.Add(suggestionKey, num);

            return name;
        }

        public static Microsoft.FSharp.Core.FSharpFunc<string, string> createFilenameDeduplicator(IEnumerable<string> initialUniqueNames)
        {
            // Every initial name is stored in lowercase, so later collisions ignore case. A null
            // entry in initialUniqueNames throws here.
            var uniqueNames = Microsoft.FSharp.Collections.SetModule.OfSeq(initialUniqueNames.Select(item => item.ToLower()));

            var baseNames = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpMap<string, int>>(Microsoft.FSharp.Collections.MapModule.Empty<string, int>());

            // The returned function keeps state between calls. Each result is added to
            // uniqueNames, so calling it again with the same name gives a new suffix.
            var dedupeFunction = Microsoft.FSharp.Core.FSharpFunc<string, string>.FromConverter(
                (name) =>
                {
                    var toLower = name.ToLower();

                    // Only names that collide are rewritten; a new name is returned as is, with
                    // its casing unchanged.
                    var result = uniqueNames.Contains(toLower) ? Sanitizer.deduplicateNameForFile(baseNames, uniqueNames, name) : name;

                    uniqueNames = uniqueNames.Add(result.ToLower());

                    return result;
                }
            );

            return dedupeFunction;
        }
    }
}
