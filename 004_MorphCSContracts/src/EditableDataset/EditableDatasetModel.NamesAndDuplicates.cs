/*
 * Tracks, for each base name, which numeric suffixes are taken. A name such as "Col(3)" splits
 * into base "Col" and index 3, and a bare name counts as index 0. FindBaseNameAndIndex does that
 * split for every method. The constructor seeds the table from existing names, and the other
 * methods record, release or test a single name, or hand out fresh names by picking a free index
 * and writing it as "Base(n)". The table persists across calls, so a released index can be handed
 * out again, and names picked by GetUniqueNameWithBase and GetUniqueNames never use index 1.
 */
using System.Linq;

namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel
    {
        public class ColumnNameGenerator
        {
            /// <summary>
            /// Per-base record: UsedIndices holds the suffix numbers already taken, with 0 standing
            /// for the name without a suffix.
            /// </summary>
            internal sealed class NameTracking
            {
                public string BaseName;
                public System.Collections.Generic.HashSet<int> UsedIndices;

                /// <summary>
                /// With addZero set, the bare base name is reserved at once; the constructor and
                /// the untracked branch of GetUniqueNameWithBase both create entries this way.
                /// </summary>
                public NameTracking(string baseName, bool addZero)
                {
                    BaseName = baseName;
                    UsedIndices = new System.Collections.Generic.HashSet<int>();
                    if (addZero)
                        UsedIndices.Add(0);
                }
            }

            System.Collections.Generic.Dictionary<string, NameTracking> trackingData = new System.Collections.Generic.Dictionary<string, NameTracking>();
            /// <summary>
            /// Reused buffer for building names; each generating method clears it first and copies
            /// its result out with ToString.
            /// </summary>
            readonly System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);

            /// <summary>
            /// Registers every existing name. A base first seen here gets index 0 reserved as well,
            /// so with only "Col(3)" present the bare "Col" also counts as taken. Negative parsed
            /// indices are stored as 0.
            /// </summary>
            public ColumnNameGenerator(string[] names)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    (string baseName, int index) = FindBaseNameAndIndex(names[i]);
                    if (!trackingData.TryGetValue(baseName, out var tracking))
                    {
                        tracking = new NameTracking(baseName, true);
                        trackingData.Add(baseName, tracking);
                    }

                    int indexToAdd = index > 0 ? index : 0;
                    tracking.UsedIndices.Add(indexToAdd);
                }
            }

            /// <summary>
            /// Splits a trailing "(n)" off a name using the last '(' and the last ')'. Example: for
            /// "Col(3)", start is 3 and end is 5, the text between is "3", and the result is
            /// ("Col", 3). Null input, a missing bracket, brackets in the wrong order, a '(' at
            /// position 0 or non-numeric text all return the whole input with index 0, so "(3)"
            /// stays ("(3)", 0).
            /// </summary>
            public static (string baseName, int index) FindBaseNameAndIndex(string input)
            {
                if (input == null)
                    return (input, 0);

                var start = input.LastIndexOf('(');
                var end = input.LastIndexOf(')');
                var anyIsMissing = start == -1 || end == -1;
                if (anyIsMissing)
                    return (input, 0);

                var indexIsMoreLeftThanEnd = start < end;
                if (indexIsMoreLeftThanEnd && start > 0)
                {
                    var indexStr = input.Substring(start + 1, end - start - 1);
                    if (int.TryParse(indexStr, out int index))
                        return (input.Substring(0, start), index);
                }

                return (input, 0);
            }

            /// <summary>
            /// Names whose base is not already tracked start a new tracking entry for that base.
            /// </summary>
            public void AddNameIndexAsUsed(string columnName)
            {
                (string baseName, int index) = FindBaseNameAndIndex(columnName);
                if (!trackingData.TryGetValue(baseName, out var tracking))
                {
                    // Unlike the constructor, index 0 is not reserved here, and the parsed index
                    // is stored unchanged, even when it is negative.
                    tracking = new NameTracking(baseName, false);
                    trackingData.Add(baseName, tracking);
                }
                tracking.UsedIndices.Add(index);
            }

            /// <summary>
            /// Frees one index. The base entry stays in the table even if its set becomes empty,
            /// and unknown names are ignored.
            /// </summary>
            public void RemoveFromUsedNamesList(string name)
            {
                (string baseName, int index) = FindBaseNameAndIndex(name);
                if (trackingData.TryGetValue(baseName, out var tracking) && tracking.UsedIndices.Contains(index))
                {
                    tracking.UsedIndices.Remove(index);
                }
            }

            /// <summary>
            /// Returns the requested name when its base is tracked and its index is free, claiming
            /// that index. Otherwise a fresh name is built from the base alone. With "Col"
            /// untracked, a request for "Col(5)" comes back as "Col"; a taken "Col(2)" comes back
            /// as whatever "Col(n)" GetUniqueNameWithBase picks.
            /// </summary>
            public string GetUniqueName(string columnName)
            {
                (string baseName, int index) = FindBaseNameAndIndex(columnName);

                if (trackingData.TryGetValue(baseName, out var tracking) && !tracking.UsedIndices.Contains(index))
                {
                    tracking.UsedIndices.Add(index);
                    return columnName;
                }

                // Fallback: Compute a unique name based on base name
                return GetUniqueNameWithBase(baseName);
            }

            public string GetUniqueNameWithBase(string baseName)
            {
                if (trackingData.TryGetValue(baseName, out var tracking))
                {
                    int count = tracking.UsedIndices.Count;

                    // The search starts at 2, or at the set size once more than 40 indices are
                    // used, so large sets never revisit lower free indices. Example: used {0, 2}
                    // gives count 2 and start 2; index 2 is taken, so the result is "Base(3)" and
                    // 3 is recorded.
                    var startIndex = count > 40 ? count : 2;
                    int newIndex = startIndex;
                    stringBuilder.Clear();
                    stringBuilder.Append(baseName);

                    // Find the next available index
                    for (; tracking.UsedIndices.Contains(newIndex); newIndex++)
                    {
                    }

                    if (newIndex > 1)
                    {
                        stringBuilder.Append('(');
                        stringBuilder.Append(newIndex);
                        stringBuilder.Append(')');
                    }
                    var name = stringBuilder.ToString();
                    tracking.UsedIndices.Add(newIndex);

                    return name;
                }
                else
                {
                    // Base name not found, add it and return
                    tracking = new NameTracking(baseName, true);
                    // An untracked base is registered with index 0 reserved and returned bare.
                    trackingData.Add(baseName, tracking);

                    return baseName;
                }
            }
            /// <summary>
            /// Produces count distinct names for one base in a single pass, recording each index as
            /// it goes. An untracked base starts without index 0 reserved, so its first name is the
            /// bare base.
            /// </summary>
            public string[] GetUniqueNames(string baseName, int count)
            {
                if (count <= 0) return System.Array.Empty<string>();
                if (!trackingData.TryGetValue(baseName, out var tracking))
                {
                    tracking = new NameTracking(baseName, false);
                    trackingData.Add(baseName, tracking);
                }
                stringBuilder.Clear();
                stringBuilder.Append(baseName);
                var baseNameLen = stringBuilder.Length;

                // The scan starts at 0, the bare name, unless more than 40 indices are used; then
                // it starts at the set size.
                var rangeStartI = tracking.UsedIndices.Count > 40 ? tracking.UsedIndices.Count : 0;
                var result = new string[count];

                var i = 0;
                while (i < result.Length)
                {
                    for (; tracking.UsedIndices.Contains(rangeStartI);)
                    {
                        // Index 1 is jumped over. Example: used {0, 2} steps from 0 to 2 and then
                        // to 3, yielding "Base(3)", and "Base(4)" on the next round.
                        if (++rangeStartI == 1) rangeStartI++;
                    }
                    // Trimming back to the base length reuses the prefix for each name.
                    stringBuilder.Length = baseNameLen;
                    if (rangeStartI > 1)
                    {
                        stringBuilder.Append('(');
                        stringBuilder.Append(rangeStartI);
                        stringBuilder.Append(')');
                    }
                    tracking.UsedIndices.Add(rangeStartI);
                    result[i] = stringBuilder.ToString();
                    i++;
                }
                return result;
            }
            /// <summary>
            /// A name ending in "(0)" parses to the same index as the bare name, so both give the
            /// same answer.
            /// </summary>
            public bool IsNameInUse(string name)
            {
                (string baseName, int index) = FindBaseNameAndIndex(name);
                return trackingData.TryGetValue(baseName, out var tracking) && tracking.UsedIndices.Contains(index);
            }
        }
    }
}
