/*
 * Holds search criteria for the extended server client and checks that at least one usable
 * criterion is set.
 */
using System;
using System.Linq;
using global::Morph.Server.Sdk.Client;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, IExtendedMorphServerApiClient
{
    public partial class SearchOptions
    {
        public static readonly Guid TopLevelDirectory = Guid.Empty;

        public string? SearchText { get; set; } = null;

        public Guid? ParentDirectory { get; set; } = null;

        public (string, string)[] ShouldInclude { get; set; } = Array.Empty<(string, string)>();

        public (string, string)[] ShouldEqual { get; set; } = Array.Empty<(string, string)>();

        public bool IncludeComputedMetrics { get; set; } = false;

        /// <summary>
        /// Passes on the first usable criterion and throws otherwise; ParentDirectory and
        /// IncludeComputedMetrics are not checked, so options with only a parent directory still
        /// throw.
        /// </summary>
        public void EnsureValid()
        {
            if (!string.IsNullOrWhiteSpace(this.SearchText))
            {
                return;
            }

            // A null array gives null, which "== true" treats as no match; a pair counts only when
            // both parts are non-blank, so [("name", " ")] alone is not enough.
            if (this.ShouldEqual?.Any(x => !string.IsNullOrWhiteSpace(x.Item1) && !string.IsNullOrWhiteSpace(x.Item2)) == true)
            {
                return;
            }

            if (this.ShouldInclude?.Any(x => !string.IsNullOrWhiteSpace(x.Item1) && !string.IsNullOrWhiteSpace(x.Item2)) == true)
            {
                return;
            }

            throw new Exception(StringResolver.Lookup(-1523367224));
        }
    }
}
