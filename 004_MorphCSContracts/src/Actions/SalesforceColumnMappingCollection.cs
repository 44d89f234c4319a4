/*
 * Holds mappings between input column names (Name1) and Salesforce field names (Name2). Validation
 * checks that there is at least one pair, that each Salesforce name is present and unique, and,
 * when metadata is available, that the input columns exist. Clone copies the mapping pair by pair.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Capabilities;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    public class SalesforceColumnMappingCollection : NamePairCollection
    {
        public SalesforceColumnMappingCollection()
            : base()
        {
        }

        public SalesforceColumnMappingCollection(IEnumerable<NamePair> items)
            : base()
        {
            AddRange(items);
        }

        public void ValidateProperties(ErrorCollection res, MetaDataset mds)
        {
            // An empty mapping adds one message and returns at once, so none of the per-item,
            // duplicate or existence checks run.
            if (Count == 0)
            {
                res.Add("Please specify at least one column name for mapping.");
                return;
            }

            foreach (var item in this)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, item.Name2, "salesforceColumnName");
            }

            // Duplicates are checked only among Salesforce names, so one input column may still
            // feed several fields.
            ValidationUtil.ValidateDuplicateNames(res, Names2, "field name");

            // Input columns are checked against the dataset only once the metadata is calculated;
            // before that, unknown column names pass.
            if (MetaDataset.IsCalculated(mds))
            {
                ValidationUtil.ValidateColumnsExistence(res, mds.Dataset, Names1);
            }
        }

        public SalesforceColumnMappingCollection Clone()
        {
            return new SalesforceColumnMappingCollection(this.Select(x => x.Clone()));
        }
    }
}
