using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Collection of matching column objects
    /// </summary>
    public class MatchingColumnCollection : NamePairCollection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MatchingColumnCollection() 
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MatchingColumnCollection(System.Collections.Generic.IEnumerable<NamePair> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Validates our properties
        /// </summary>
        /// <param name="res">The ValidationResult object that we will return as a result.</param>
        /// <param name="mds1">The internal metadataset to validate against (datasource).</param>
        /// <param name="mds2">The internal metadataset, calculated previously to this one (datasource), that we are matching against.</param>
        public void ValidateProperties(ErrorCollection res, MetaDataset mds1, MetaDataset mds2, string secondTableDisplayName = "second table")
        {
            // An empty collection adds a single error and stops, so no per-pair or existence
            // checks run.
            if (Count == 0)
            {
                res.Add(DisplayText.alr(14786518));
                return;
            }
            foreach (var c in this)
            {
                // Every pair needs both names; the second message is suffixed with the caller's
                // table label.
                ValidationUtil.ValidateRequiredStringProperty(res, c.Name1, DisplayText.alr(14771588));
                ValidationUtil.ValidateRequiredStringProperty(res, c.Name2, DisplayText.alr(14782486) + secondTableDisplayName);
            }
            // Duplicates are checked on each side independently, so one input column may not
            // appear twice.
            ValidationUtil.ValidateDuplicateNames(res, Names1, DisplayText.alr(14771711), false);
            ValidationUtil.ValidateDuplicateNames(res, Names2, DisplayText.alr(14782572) + secondTableDisplayName, false);
            // Existence is checked per side, only when that side's metadata is calculated.
            if (MetaDataset.IsCalculated(mds1))
                ValidationUtil.ValidateColumnsExistence(res, mds1.Dataset, Names1);
            if (MetaDataset.IsCalculated(mds2))
                ValidationUtil.ValidateColumnsExistence(res, mds2.Dataset, Names2);
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone.</returns>
        public MatchingColumnCollection Clone()
        {
            // Each pair is cloned, so the new collection shares no NamePair instances.
            return new MatchingColumnCollection(this.Select(x => x.Clone()));
        }
    }
}
