using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Execution.Indicator;
using Morph.CSContracts.Presentation;
using Morph.CSContracts.Visitor;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Implements the 'rename columns' transformation.
    /// </summary>
    [DisplayName("Rename columns")]
    [MiniHelp("Rename one or more columns.")]
    [Tags("Basic")]
    [HelpTopic("rename")]
    public class RenameColumnsTransformation : TransformationBase
    {
        /// <summary>
        /// Creates an empty transformation.
        /// </summary>
        public RenameColumnsTransformation()
            : base(1, 1)
        {
            // Starts with one blank pair, so a new step fails validation until both names are
            // filled in.
            Names = new NamePairCollection(new[] { new NamePair() });
        }

        /// <summary>
        /// Creates a transformation with specificed collection of name pairs.
        /// </summary>
        public RenameColumnsTransformation(NamePairCollection names)
            : base(1, 1)
        {
            Names = names;
        }

        /// <summary>
        /// Returns name pairs.
        /// </summary>
        public NamePairCollection Names { get; set; }

        /// <summary>
        /// Checks if properties in the transformation are valid.
        /// </summary>
        /// <param name="proj">Project.</param>
        /// <param name="res">Result with errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // An empty collection is reported, but the loop below still runs harmlessly over zero
            // pairs.
            if (Util.IsListNullOrEmpty(Names))
            {
                res.Add(Captions.RenameColumnsTransformation_LeastOneMustBeDefined);
            }
            foreach (NamePair pair in Names)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, pair.Name1, Captions.RenameColumnsTransformation_OldName, false);

                ValidationUtil.ValidateRequiredStringProperty(res, pair.Name2, Captions.RenameColumnsTransformation_NewName, false);
                ValidationUtil.ValidateColumnName(res, pair.Name2, Captions.RenameColumnsTransformation_NewName);

                // The comparison is case-sensitive (ignoreCase is false), so renaming "a" to "A"
                // counts as a real change.
                if (string.Compare(pair.Name2, pair.Name1, false) == 0)
                {
                    res.Add(Captions.RenameColumnsTransformation_NewAndOldMustBeDifferent);
                }
            }

            // Prevent more than one rename on the same column
            ValidationUtil.ValidateDuplicateNames(res, Names.Names1, Captions.RenameColumnsTransformation_OldName, false);
            // Prevent duplicate new column names
            ValidationUtil.ValidateDuplicateNames(res, Names.Names2, Captions.RenameColumnsTransformation_NewName, false);

            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, Names.Names1, null);
                // Builds the final column list: each existing name maps to itself, then every
                // renamed name is replaced by its new name. A duplicate in the values means a new
                // name collides with a column that is not renamed. For example, renaming a to b
                // while b is kept gives b twice.
                var oldName2NameDict = FirstInput.Dataset.FieldNames.ToDictionary(c => c, c => c);
                foreach (NamePair pair in Names)
                {
                    // The indexer assignment adds an entry even for an old name that is not in the
                    // input. Such a name is already reported by the existence check above.
                    oldName2NameDict[pair.Name1] = pair.Name2;
                }
                ValidationUtil.ValidateDuplicateNames(res, oldName2NameDict.Select(kvp => kvp.Value), Captions.RenameColumnsTransformation_NewName_FinalName, false);
            }
        }

        /// <summary>
        /// Returns a description of the transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Properties can only be valid here with at least one pair, so this else
                    // branch is defensive.
                    if (Names.Any())
                    {
                        // Shows the first pair, then a count of the rest. For example, three pairs
                        // give the first rename plus "2" more.
                        string res = Captions.TransformationDescription_Rename + ContractsUtil.ColumnName(Names[0].Name1) + Captions.TransformationDescription_Rename_NameSeparator
                                     + ContractsUtil.ColumnName(Names[0].Name2);
                        if (Names.Count > 1)
                        {
                            res += Captions.PointSeparator + (Names.Count - 1) + Captions.TransformationDescription_MoreColumns;
                        }
                        return res;
                    }
                    else
                    {
                        return DisplayName + Captions.EmptyTransformationResultsInAnUnmodifiedDataset;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects column names used by transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Both old and new names are collected, so references to either side are tracked.
            CollectColumnNames(Names.Select(c => c.Name1));
            CollectColumnNames(Names.Select(c => c.Name2));
        }

        /// <summary>
        /// Read attributes from xml.
        /// </summary>
        /// <param name="data">XML element in the configuration file with information about transformations.</param>
        public override void ReadOverride(XElement data)
        {
            Names.Read(data.Element(XmlTags.RenamesTag));
        }

        /// <summary>
        /// Save attributes in the xml.
        /// </summary>
        /// <param name="name">Name of the element in xml.</param>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(Names.Save(XmlTags.RenamesTag));

            return res;
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // Only the name pairs are deep-copied. Any state kept by the base class is not carried
            // over.
            return new RenameColumnsTransformation
            {
                Names = Names.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            // Reuses the remove step's closing caption text.
            step.Description.AddText(Captions.TransformationDescription_Rename + ContractsUtil.QuantityString(Names, Captions.column)
                + Captions.RemoveColumnsTransformation_DocumentationText2);

            Table table = new Table(2);
            table.AddRow(Captions.OriginalName, Captions.NewName);
            foreach (NamePair pair in Names)
            {
                table.AddRow(pair.Name1, pair.Name2);
            }
            step.Items.Add(table);
        }
    }
}
