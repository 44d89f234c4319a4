/*
 * Defines a two-input transform step that orders the first input's columns using a list of names
 * held in one column of a second table, with a setting for columns absent from that list. The
 * second table is kept both as a live reference and as a stored name, so a name is still available
 * when no table object is attached. Validation, the one-line description, XML save and read,
 * cloning and generated documentation all work from the column name, the not-in-list option and
 * the second table name.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Reorder columns with list")]
    [HelpTopic("reordercolumnswithlist")]
    [MiniHelp("Put columns in a custom order defined by a list of names in another table.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.ReorderColumns)]
    public class ReorderColumnsWithListAction : ActionBase
    {
        private Table secondTable;
        /// <summary>
        /// Fallback name, read only while secondTable is null.
        /// </summary>
        private string secondTableName = string.Empty;

        private string columnName = string.Empty;
        /// <summary>
        /// Decides where columns missing from the list end up; read defaults it to
        /// PreservePosition.
        /// </summary>
        private ReorderColumnsNotInListOption columnsNotInListOption;

        public ReorderColumnsWithListAction()
            : base(2, 1)
        {
        }

        public string ColumnName
        {
            get => columnName;
            set => columnName = value;
        }

        public ReorderColumnsNotInListOption ColumnsNotInListOption
        {
            get => columnsNotInListOption;
            set => columnsNotInListOption = value;
        }

        // The input dataset which acts as a second source of data
        public override Table SecondTable
        {
            get => secondTable;
            // Attaching a table also wires its Output into SecondInput and records its name;
            // detaching clears SecondInput but keeps the last stored name, so SecondTableName
            // still returns it afterwards.
            set
            {
                secondTable = value;
                if (secondTable != null)
                {
                    SecondInput = secondTable.Output;
                    SecondTableName = secondTable.Name;
                }
                else
                {
                    SecondInput = null;
                }
            }
        }

        public override string SecondTableName
        {
            // An attached table's current name always wins over the stored one.
            get => secondTable != null ? secondTable.Name : secondTableName;
            set => secondTableName = value;
        }

        /// <summary>
        ///     Handles the rename of tables, by updating table names in actions representing sources and destinations
        ///     of tables.
        /// </summary>
        /// <remarks>
        ///     Because of the nature of the rename operation, the new <paramref name="newName"/>
        ///     is only passed to one of the actions, where the <paramref name="table"/> is used.
        ///     When the actions are processed, the rest of the actions use the
        ///     new (modified) <see cref = "Morph.CSContracts.Actions.Table" /> property.
        /// </remarks>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference comparison, so only the exact table object attached here is affected; the
            // stored name surfaces only if that table is later detached.
            if (ReferenceEquals(table, SecondTable))
            {
                SecondTableName = newName;
            }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, Strings.ColumnName, false);

            // The existence check reads SecondInput.Dataset, so it runs only once both inputs have
            // been calculated; before that only the required-name check applies.
            if (IsFirstInputCalculated && IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, ColumnName);
            }
        }

        /// <summary>
        /// Null whenever properties are invalid, so callers must handle a missing description.
        /// </summary>
        public override string Description => ArePropertiesValid
            ? Strings.ActionReorderColumnsWithList + ColumnName.ColumnName() + Strings.ActionWithListInTable + SecondTableName.TableName()
            : null;

        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnName);
        }

        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue(XmlName.ColumnName, true);
            // Older saves without this attribute load as PreservePosition.
            ColumnsNotInListOption = data.GetXAttributeEnumValue(XmlName.ReorderColumnsNotInListOption, ReorderColumnsNotInListOption.PreservePosition);
        }

        public override XElement Save(string name)
        {
            var stepElm = base.Save(name);
            // An empty column name is left out of the XML, while the option is always written.
            stepElm.AddStringAttributeIfNotEmpty(XmlName.ColumnName, ColumnName);
            stepElm.Add(XmlUtil.CreateAttribute(XmlName.ReorderColumnsNotInListOption, ColumnsNotInListOption));
            return stepElm;
        }

        public override ActionBase Clone()
        {
            // Only the two settings are copied explicitly after the generic clone.
            var res = Clone<ReorderColumnsWithListAction>();
            res.ColumnName = ColumnName;
            res.ColumnsNotInListOption = ColumnsNotInListOption;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            Paragraph d = step.Description;
            d.AddText(Strings.ActionReorderColumnsWithList + ColumnName.ColumnName() + Strings.ActionWithListInTable);
            d.AddTableName(SecondTableName);

            d.AddText(Strings.ActionReorderColumnsWithListNotInList);
            var explanation = Strings.ActionReorderColumnsWithListNotInListExplanation;
            // An option value outside these three cases adds nothing, leaving only the explanation
            // prefix.
            switch (ColumnsNotInListOption)
            {
                case ReorderColumnsNotInListOption.PreservePosition:
                    explanation += Strings.ActionReorderColumnsWithListNotInListPreserve;
                    break;

                case ReorderColumnsNotInListOption.MoveLeft:
                    explanation += Strings.ActionReorderColumnsWithListNotInListMoveLeft;
                    break;

                case ReorderColumnsNotInListOption.MoveRight:
                    explanation += Strings.ActionReorderColumnsWithListNotInListMoveRight;
                    break;
            }

            step.AddParagraph(explanation);
        }
    }
}
