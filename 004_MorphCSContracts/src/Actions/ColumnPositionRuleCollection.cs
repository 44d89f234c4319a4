/*
 * Holds an ordered list of column position rules that its base class stores as XML under
 * ElementName, and runs per-rule work over all of them. Column collection and validation first go
 * to each rule. Once the dataset is calculated, validation also checks that every rule name and
 * after-column name exists. GetDescriptions gives one text per rule in list order, and Clone
 * copies each rule.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    public class ColumnPositionRuleCollection : XmlPersistableCollection<ColumnPositionRule>
    {        
        public ColumnPositionRuleCollection()
        {            
        }

        public ColumnPositionRuleCollection(IEnumerable<ColumnPositionRule> items)
        {
            this.AddRange(items);
        }
        
        protected override string ElementName
        {
            get { return dw.alr(14771805); }
        }

        public IEnumerable<string> ColumnNames
        {
            get
            {
                // Includes the ColumnName of every rule, even rules with UseColumnName false, and
                // is evaluated lazily over the current contents.
                return from r in this select r.ColumnName;
            }
        }

        public IEnumerable<string> AfterColumnNames
        {
            get
            {
                // Only AfterColumn rules contribute, so the empty after-names of other rules are
                // never checked for existence.
                return from r in this where r.Position == ColumnPosition.AfterColumn select r.AfterColumnName;
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            foreach (var rule in this)            
                rule.CollectColumnNames(refColumnNames);            
        }

        public void ValidateProperties(ErrorCollection res, MetaDataset metaDataset)
        {
            foreach (var rule in this)            
                rule.ValidateProperties(res);            
            if (MetaDataset.IsCalculated(metaDataset))
            {
                ValidationUtil.ValidateColumnsExistence(res, metaDataset.Dataset, this.ColumnNames, null);
                ValidationUtil.ValidateColumnsExistence(res, metaDataset.Dataset, this.AfterColumnNames, null);
            }
        }

        public string[] GetDescriptions()
        {
            var str = string.Empty;
            var i = 0;
            // The array has one slot per rule; a position that matches no case leaves an empty
            // string in its slot.
            var res = new string[this.Count];
            foreach (var rule in this)
            {
                str = string.Empty;
                switch (rule.Position)
                {
                    case ColumnPosition.Leftmost:
                        str = dw.alr(14771894) + ContractsUtil.ColumnName(rule.ColumnName) + dw.alr(14771842);
                        break;
                    case ColumnPosition.Rightmost:
                        str = dw.alr(14771894) + ContractsUtil.ColumnName(rule.ColumnName) + dw.alr(14771858);
                        break;
                    case ColumnPosition.AfterColumn:                     
                        str = dw.alr(14771939) + ContractsUtil.ColumnName(rule.ColumnName) + dw.alr(14771951) + ContractsUtil.ColumnName(rule.AfterColumnName);                                                                        
                        break;
                }
                res[i] = str;
                i++;
            }
            return res;
        }

        public ColumnPositionRuleCollection Clone()
        {
            // Each rule is cloned, so the new collection holds its own rule objects.
            return new ColumnPositionRuleCollection(from r in this select r.Clone());
        }
    }
}
