/*
 * Holds a list of attachment definitions and forwards validation and column and parameter name
 * collection to each item in list order, so all errors and names land in one shared target
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Actions
{
    public class IssueAttachmentDefinitionCollection : XmlPersistableCollection<IssueAttachmentDefinition>
    {
        public IssueAttachmentDefinitionCollection()
        {
        }

        public IssueAttachmentDefinitionCollection(IEnumerable<IssueAttachmentDefinition> items)
        {
            AddRange(items);
        }

        protected override string ElementName
        {
            get { return dw.alr(14807341); }
        }

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            foreach (IssueAttachmentDefinition item in this)
            {
                item.ValidateProperties(res, parameters, metaDataset);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            foreach (IssueAttachmentDefinition item in this)
            {
                item.CollectColumnNames(names);
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            foreach (IssueAttachmentDefinition item in this)
            {
                item.CollectParameterNames(names);
            }
        }

        public IssueAttachmentDefinitionCollection Clone()
        {
            // Each item is cloned through its own Clone before being added, so the new collection
            // holds no definition of this one.
            return new IssueAttachmentDefinitionCollection(this.Select(x => x.Clone()));
        }

        public void GenerateDocumentation(Step step)
        {
            // Two-column table whose header row reuses the strings used for the type attribute and
            // for ElementName, followed by one row per item with its type's enum description and
            // its DisplayName.
            var table = new Documentation.Table(2);
            table.AddRow(dw.alr(14769692), dw.alr(14807341));
            foreach (IssueAttachmentDefinition item in this)
            {
                table.AddRow(EnumUtil.GetEnumDescription(item.Type), item.DisplayName);
            }
            step.Items.Add(table);
        }
    }
}
