using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Defines the pivot transformation.
    /// </summary>
    [ActionCategory("Transform", new string[] { "Advanced" })]
    [DisplayName("Pivot")]
    [HelpTopic("pivot")]
    [MiniHelp("Create a matrix table from a straight table.")]
    public class PivotTransformation : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PivotTransformation"/> class.
        /// </summary>
        public PivotTransformation()
            : base(1, 1)
        {
        }

        // Both column names start empty, and validation reports them as missing until they are
        // set.
        string labelsColumnName = string.Empty;

        /// <summary>
        /// Gets or sets the name of the labels column.
        /// </summary>
        public string LabelsColumnName
        {
            get
            {
                return labelsColumnName;
            }

            set
            {
                labelsColumnName = value;
            }
        }

        string dataColumnName = string.Empty;

        /// <summary>
        /// Gets or sets the name of the data column.
        /// </summary>
        public string DataColumnName
        {
            get
            {
                return dataColumnName;
            }

            set
            {
                dataColumnName = value;
            }
        }

        PivotAggregation aggregation;

        /// <summary>
        /// Gets or sets a value indicating what function to apply when data is clustered into categories.
        /// </summary>
        public PivotAggregation Aggregation
        {
            get
            {
                return aggregation;
            }

            set
            {
                aggregation = value;
            }
        }

        /// <summary>
        /// Validates this actions properties.
        /// </summary>
        /// <param name="proj">Project instance. Contains all actions and parameters. Use to retrieve parameter values for validation.</param>
        /// <param name="res">The errors collection.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, LabelsColumnName, "Labels column name", false);
            ValidationUtil.ValidateRequiredStringProperty(res, DataColumnName, "Data column name", false);

            // Only validate calculated tables - "imported" tables would already have been validated at import time
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, LabelsColumnName);
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, DataColumnName);
            }
        }

        /// <summary>
        /// Gets the description of the concrete transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    var description = "Use ";
                    // An empty name is shown as "(none)" so the sentence stays readable, although
                    // in practice validation already rejects it.
                    description += ContractsUtil.ColumnName(string.IsNullOrEmpty(LabelsColumnName) ? "(none)" : LabelsColumnName);
                    description += " as labels column and use ";
                    description += Aggregation.GetEnumDescription() + " of ";
                    description += ContractsUtil.ColumnName(string.IsNullOrEmpty(DataColumnName) ? "(none)" : DataColumnName);
                    description += " as data column.";
                    return description;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Collects column names from a transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Both names are reported even when empty, so the collector has to tolerate empty
            // entries.
            CollectColumnNames(new string[] { LabelsColumnName, DataColumnName });
        }

        /// <summary>
        /// Reads this transformation's properties from an XML element.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void ReadOverride(XElement data)
        {
            LabelsColumnName = XmlUtil.GetXAttributeValue(data, "LabelsColumnName");
            DataColumnName = XmlUtil.GetXAttributeValue(data, "DataColumnName");
            // Sum is the fallback when the attribute is missing or cannot be parsed.
            Aggregation = XmlUtil.GetXAttributeEnumValue<PivotAggregation>(data, "Aggregation", PivotAggregation.Sum);
        }

        /// <summary>
        /// Returns this transformation as XML.
        /// </summary>
        /// <param name="name">The XML element name.</param>
        public override XElement Save(string name)
        {
            var el = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(el, "LabelsColumnName", LabelsColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(el, "DataColumnName", DataColumnName);
            // The aggregation is always written, even when it is the default, unlike the two
            // column names.
            el.Add(new XAttribute("Aggregation", Aggregation));
            return el;
        }

        /// <summary>
        /// Generates the description in the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The collection of appendices. Use this to add long queries or code snippets to the documentation.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Use ", null);
            // Mirrors the Description text; keep both in step when changing the wording.
            step.Description.AddColumnName(string.IsNullOrEmpty(LabelsColumnName) ? "(none)" : LabelsColumnName);
            step.Description.AddText(" as labels column and use " + Aggregation.GetEnumDescription() + " of ", null);
            step.Description.AddColumnName(string.IsNullOrEmpty(DataColumnName) ? "(none)" : DataColumnName);
            step.Description.AddText(" as data column.", null);
        }
    }
}
