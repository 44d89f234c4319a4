/*
 * Checks whether a set of metric or dimension ids can be used together, using a compatibility
 * table read once per process from a zipped JSON resource in the assembly. The table maps each
 * normalized id to the anchor names under which it appears. GetInvalidMetricCombination awaits
 * LoadHintsAsync, then intersects these anchor sets across the requested ids and reports the pair
 * at which the intersection first becomes empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.GoogleApi.Analytics
{
    public class GoogleAnalyticsHintProvider
    {
        public GoogleAnalyticsHintProvider()
        {
        }

        /// <summary>
        /// Returns null when no conflict is found or when any id is absent from the table, so an
        /// unknown id gives no verdict rather than an error. Example: x anchored by A and B, y only
        /// by C, gives {A, B} ∩ {C} = empty, so (x, y).
        /// </summary>
        public async Task<Tuple<string, string>> GetInvalidMetricCombination(IEnumerable<string> metricOrDimIds, CancellationToken token)
        {
            // Duplicates are removed before normalization, so ids differing only in case or
            // spacing both count here.
            var used = new HashSet<string>(metricOrDimIds ?? new string[0]);
            var order = new List<string>();

            // A single id cannot conflict with anything, so the table is not loaded.
            if (used.Count < 2)
            {
                return null;
            }

            await LoadHintsAsync(token);

            HashSet<string> common = null;
            foreach (var id in used)
            {
                // Also stops here if LoadHintsAsync swallowed a cancellation and left the table
                // empty.
                token.ThrowIfCancellationRequested();
                string key = NormalizeId(id);
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                if (!_anchoredCompat.TryGetValue(key, out HashSet<string> anchors))
                {
                    return null;
                }

                // An id with no anchors conflicts with everything and is reported paired with
                // itself.
                if (anchors.Count == 0)
                {
                    // 'id' is anchored nowhere.
                    return Tuple.Create(key, key);
                }

                if (common == null)
                {
                    common = new HashSet<string>(anchors);
                    order.Add(key);
                    continue;
                }

                // The running set keeps the anchors shared by every id accepted so far, and order
                // lists those ids so a conflict can name the last one.
                common.IntersectWith(anchors);
                if (common.Count == 0)
                {
                    string last = order.LastOrDefault();
                    return Tuple.Create(last, key);
                }

                order.Add(key);
            }

            return null;
        }

        private static string NormalizeId(string id)
        {
            return id?.ToLowerInvariant().Trim();
        }

        private static readonly Dictionary<string, HashSet<string>> _anchoredCompat = new Dictionary<string, HashSet<string>>();
        private static readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);
        private static bool _isInitialized = false;

        internal static async Task LoadHintsAsync(CancellationToken token)
        {
            if (_isInitialized)
            {
                return;
            }

            await _initLock.WaitAsync(token);
            try
            {
                // Re-checked under the lock so a caller that waited while another finished loading
                // does not add every entry a second time.
                if (_isInitialized)
                {
                    return;
                }

                JToken rawJson = await LoadEmbeddedZipEntryToJsonAsync(typeof(GoogleAnalyticsHintProvider).Assembly, StringResolver.Lookup(-1523393074), StringResolver.Lookup(-1523393129), token);
                if (!(rawJson is JObject rawData))
                {
                    throw new Exception(StringResolver.Lookup(-1523393149));
                }

                // The JSON is inverted here: each top-level property is an anchor whose object
                // value lists ids as property names. Ids are normalized but anchor names are
                // stored as written.
                foreach (var anchorProp in rawData.Properties())
                {
                    if (!(anchorProp.Value is JObject anchoredBy))
                    {
                        continue;
                    }

                    foreach (var anchorProp2 in anchoredBy.Properties())
                    {
                        string id = NormalizeId(anchorProp2?.Name);
                        if (string.IsNullOrWhiteSpace(id))
                        {
                            continue;
                        }

                        if (!_anchoredCompat.TryGetValue(id, out var anchors))
                        {
                            anchors = new HashSet<string>();
                            _anchoredCompat[id] = anchors;
                        }

                        anchors.Add(anchorProp.Name);
                    }
                }

                // Set only after the whole table is built; a cancelled load is swallowed below and
                // leaves this false, so the next call retries.
                _isInitialized = true;
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                _initLock.Release();
            }
        }

        private static async Task<JToken> LoadEmbeddedZipEntryToJsonAsync(Assembly asm, string embeddedResourceName, string zipEntryName, CancellationToken token)
        {
            if (asm == null)
            {
                throw new ArgumentNullException(StringResolver.Lookup(-1523393259));
            }
            if (embeddedResourceName == null)
            {
                throw new ArgumentNullException(StringResolver.Lookup(-1523393276));
            }
            if (zipEntryName == null)
            {
                throw new ArgumentNullException(StringResolver.Lookup(-1523393293));
            }

            using (var stream = asm.GetManifestResourceStream(embeddedResourceName))
            {
                if (stream == null)
                {
                    throw new Exception(StringResolver.Lookup(-1523393309) + embeddedResourceName);
                }
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    // Matches on the entry's file name suffix, ignoring case, and takes the first
                    // match in archive order.
                    var entry = archive.Entries.FirstOrDefault(x => x.Name?.EndsWith(zipEntryName, StringComparison.InvariantCultureIgnoreCase) ?? false);
                    if (entry == null)
                    {
                        throw new Exception(StringResolver.Lookup(-1523328251) + zipEntryName + StringResolver.Lookup(-1523393338) + embeddedResourceName + StringResolver.Lookup(-1523393370));
                    }

                    using (var entryStream = new StreamReader(entry.Open()))
                    using (var jsonStream = new JsonTextReader(entryStream))
                    {
                        return await JToken.LoadAsync(jsonStream, token);
                    }
                }
            }
        }
    }
}
