/*
 * Holds the settings for an action that splits a text column's values on a separator into multiple
 * rows, made up of a column name and a TextSeparator. The separator validates, reads, saves and
 * documents itself. This class adds the required column-name check and maps the separator to a
 * child element named by PropertyNames.Separator.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Tables;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory("Transform", "Advanced")]
    [MiniHelp("Split text values delimited by a separator into multiple rows.")]
    [DisplayName("Split delimited text into rows")]
    [HelpTopic("subfield")]
    public class SubfieldTransformation : ActionBase
    {
        public SubfieldTransformation()
            : base(1, 1)
        {
        }

        /// <summary>
        /// Both properties are initialized, so a fresh instance can be validated or saved without
        /// null checks.
        /// </summary>
        public string ColumnName { get; set; } = string.Empty;

        public TextSeparator Separator { get; set; } = new TextSeparator();

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName,
                PropertyNames.ColumnName);
            Separator.ValidateProperties(res);
        }

        public override string Description
        {
            get
            {
                return ArePropertiesValid
                    ? "Split " +
                    ContractsUtil.ColumnName(ColumnName) +
                    " text column into multiple rows."
                    : null;
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnName);
        }

        /// <summary>
        /// Mirrors Save: the column name comes from an attribute, the separator from its child
        /// element.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, PropertyNames.ColumnName, true, false);
            Separator.Read(data.Element(PropertyNames.Separator));
        }

        public override XElement Save(string name)
        {
            var elem = base.Save(name);

            elem.Add(new XAttribute(PropertyNames.ColumnName, ColumnName), Separator.Save(PropertyNames.Separator));

            return elem;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Split ");
            step.Description.AddColumnName(ColumnName);
            // The separator supplies its own wording through GenerateDocumentation(true), which is
            // placed between "by" and the final period.
            step.Description.AddText(" text column by " + Separator.GenerateDocumentation(true) + ".");
        }
    }
}
