using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Presentation;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Removes the named columns from its single input table. Validation requires at least one
    /// name, and each name must exist when the input table is already calculated.
    /// </summary>
    [MiniHelp("Remove one or more columns.")]
    [DisplayName("Remove columns")]
    [Tags("Basic")]
    [HelpTopic("remove")]
    public class RemoveColumnsTransformation : TransformationBase
    {
        /// <summary>
        /// Creates an empty transformation.
        /// </summary>
        public RemoveColumnsTransformation()
            : base(1, 1)
        {
            // Starts empty, so a fresh instance fails validation until at least one column name is
            // added.
            ColumnNames = new StringCollection();
        }

        /// <summary>
        /// Returns names of columns to remove.
        /// </summary>
        public StringCollection ColumnNames { get; set; }

        /// <summary>
        /// Checks if properties in the transformation are valid.
        /// </summary>
        /// <param name="proj">Project.</param>
        /// <param name="res">Result with errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            if (!ColumnNames.Any())
            {
                res.Add(Captions.RemoveColumnsTransformationRequiresColumnToRemove);
            }

            // Column existence is checked only once the input schema is known. An uncalculated
            // input skips the check, and the step can still pass validation.
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames, null);
                // we can not check the removal of all columns in the table
                // because the removal may be preceded by operations that
                // add new columns expansion directive RestOfColumns
                // can not be validated
            }
        }

        /// <summary>
        /// Returns a description of the transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                // The description reads ColumnNames[0] directly. It is safe only because valid
                // properties guarantee at least one name.
                if (ArePropertiesValid)
                {
                    // Lists at most two names and then a count. For example, five names give the
                    // first two names plus "3" more columns.
                    string res = Captions.TransformationDescription_Remove + ContractsUtil.ColumnName(ColumnNames[0]);
                    if (ColumnNames.Count > 1)
                    {
                        res += Captions.CommaSeparator + ContractsUtil.ColumnName(ColumnNames[1]);
                    }
                    if (ColumnNames.Count > 2)
                    {
                        res += Captions.CommaSeparator + (ColumnNames.Count - 2) + Captions.TransformationDescription_MoreColumns;
                    }
                    return res;
                }
                return null;
            }
        }

        /// <summary>
        /// Collects column names used by transformations.
        /// </summary>
        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnNames);
        }

        /// <summary>
        /// Read attributes from xml.
        /// </summary>
        /// <param name="data">XML element in the configuration file with information about transformations.</param>
        public override void ReadOverride(XElement data)
        {
            ColumnNames.Read(data.Element(XmlTags.ColumnsTag));
        }

        /// <summary>
        /// Save attributes in the xml.
        /// </summary>
        /// <param name="name">Name of the element in xml.</param>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(ColumnNames.Save(XmlTags.ColumnsTag));

            return res;
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // The base(1, 1) settings come from the parameterless constructor. Only the column
            // names are deep-copied.
            return new RemoveColumnsTransformation
            {
                ColumnNames = ColumnNames.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(Captions.TransformationDescription_Remove +
                    ContractsUtil.QuantityString(ColumnNames, Captions.column) + Captions.RemoveColumnsTransformation_DocumentationText2);
            step.Items.Add(new List(ListType.Unordered, ColumnNames));
        }
    }
}
