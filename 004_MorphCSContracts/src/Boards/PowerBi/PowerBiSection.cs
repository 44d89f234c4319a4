/*
 * Holds the settings of one board section as plain get/set properties over private fields, adding
 * only storage to BoardSection. Nothing is validated or derived, and every value starts at its
 * default: null, or false for IsIncomplete.
 */
namespace Morph.CSContracts.Boards.PowerBi
{
    using System;
    using Morph.CSContracts.Boards;

    public class PowerBiSection : BoardSection, IBoardItemCanBeIncomplete
    {
        private Guid? catalogItemId;
        private string evaluatedUrl;
        private string assetPath;
        private bool isIncomplete;
        private string configurationError;

        public PowerBiSection() { }

        /// <summary>
        /// Nullable, so a section can have no catalog item id at all.
        /// </summary>
        public Guid? CatalogItemId { get => catalogItemId; set => catalogItemId = value; }
        public string EvaluatedUrl { get => evaluatedUrl; set => evaluatedUrl = value; }
        public string AssetPath { get => assetPath; set => assetPath = value; }
        /// <summary>
        /// IsIncomplete and ConfigurationError are separate fields; setting one never changes the
        /// other.
        /// </summary>
        public bool IsIncomplete { get => isIncomplete; set => isIncomplete = value; }
        public string ConfigurationError { get => configurationError; set => configurationError = value; }
    }
}
