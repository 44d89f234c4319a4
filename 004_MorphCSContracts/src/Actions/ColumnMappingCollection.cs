/*
 * Keeps a list of NamePair column mappings and checks them. An empty list gives one error, each
 * pair needs both names, neither side may repeat a name, and the first-side names must exist in
 * the dataset once it is calculated. Clone builds a new collection from the same pair objects.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ColumnMappingCollection : NamePairCollection
    {
        public ColumnMappingCollection()
        {
        }

        public ColumnMappingCollection(IEnumerable<NamePair> items)
        {
            this.AddRange(items);
        }

        public void ValidateProperties(ErrorCollection res, MetaDataset mds)
        {
            // An empty list stops validation after one error, so the per-pair checks never run on
            // it.
            if ((this == null) || (this.Count == 0))
            {
                res.Add(dw.alr(14771535));
                return;
            }
            foreach (var item in this)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, item.Name1, dw.alr(14771588), false);
                ValidationUtil.ValidateRequiredStringProperty(res, item.Name2, dw.alr(14771684), false);
            }
            ValidationUtil.ValidateDuplicateNames(res, this.Names1, dw.alr(14771711), false);
            ValidationUtil.ValidateDuplicateNames(res, this.Names2, dw.alr(14771744), false);
            if (MetaDataset.IsCalculated(mds))
                ValidationUtil.ValidateColumnsExistence(res, mds.Dataset, this.Names1, null);
        }

        public ColumnMappingCollection Clone()
        {
            return new ColumnMappingCollection(from m in this select m);
        }
    }
}
