/*
 * Carries a catalog item's computed result: its value text, failed value text, errors, meaning
 * key, display name and color, and last-update time.
 */
using System;

namespace Morph.CSContracts.Catalog
{
    public class CatalogItemComputedState
    {
        private string[] errors = Array.Empty<string>();
        
        public CatalogItemComputedState() { }
        
        public string[] Errors { get { return errors; } set { errors = value; } }

        public string FailedValueText { get; set; }
        public string ValueText { get; set; }
        public string MeaningKey { get; set; }
        public string MeaningDisplayName { get; set; }
        public string MeaningColor { get; set; }
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// A null or empty Errors array gives false, because a null length compared with 0 is
        /// false.
        /// </summary>
        public bool IsError { get { return Errors?.Length > 0; } }
        public bool IsNothing { get { return !IsError && string.IsNullOrEmpty(ValueText); } }
    }
}
