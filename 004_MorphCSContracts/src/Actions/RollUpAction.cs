/*
 * Holds the settings for a roll-up step: a primary key column and a parent key column that link
 * rows into a hierarchy, an amounts column, and a result type that sends the totals back to the
 * same column or to a new named column. NewColumnName matters only when ResultType is NewColumn.
 * Validation, column collection, reading and saving all apply that same condition, so a name left
 * over from a NewColumn setting is ignored once UpdateColumn is chosen. Description and
 * GenerateDocumentation build their text from the column names formatted by
 * ContractsUtil.ColumnName.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents a RollUpAction.
    /// </summary>
    [DisplayName("Roll up")]
    [HelpTopic("rollup")]
    [MiniHelp("Add amounts up a hierarchy, such as chart of accounts.")]
    [ActionCategory("Transform", "Advanced")]
    [ActionCapability(ActionCapability.AggregateData)]
    [ActionCapability(ActionCapability.HierarchyDataCalculation)]
    public class RollUpAction : ActionBase
    {
        /// <summary>
        /// Holds the enum default on a new action. ReadOverride supplies UpdateColumn as its
        /// default when reading.
        /// </summary>
        private RollUpResultType _resultType;
		/// <summary>
		/// Starts as an empty string rather than null, like the other names, so validation and
		/// saving receive a defined value on a fresh action.
		/// </summary>
		private string _primaryKeyColumnName = string.Empty;
        private string _parentKeyColumnName = string.Empty;
        private string _amountsColumnName;
        private string _newColumnName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the RollUpAction class.
        /// </summary>
        public RollUpAction()
			: base(1, 1)
		{
            // Assigned here rather than at the field, with the same empty result as the other
            // names.
            _amountsColumnName = string.Empty;
        }

        /// <summary>
        /// primary key column name
        /// </summary>
        public string PrimaryKeyColumnName
        {
            get
            {
                return _primaryKeyColumnName;
            }
            set
            {
                _primaryKeyColumnName = value;
            }
        }

        /// <summary>
        /// parent key column name
        /// </summary>
        public string ParentKeyColumnName
        {
            get
            {
                return _parentKeyColumnName;
            }
            set
            {
                _parentKeyColumnName = value;
            }
        }

        /// <summary>
        /// amounts column name
        /// </summary>
        public string AmountsColumnName
        {
            get
            {
                return _amountsColumnName;
            }
            set
            {
                _amountsColumnName = value;
            }
        }

        /// <summary>
        /// result type
        /// </summary>
        public RollUpResultType ResultType
        {
            get
            {
                return _resultType;
            }
            set
            {
                _resultType = value;
            }
        }

        /// <summary>
        /// new column
        /// </summary>
        public string NewColumnName
        {
            get
            {
                return _newColumnName;
            }
            set
            {
                _newColumnName = value;
            }
        }

        /// <summary>
        /// Validate the properties of the action
        /// </summary>
        /// <param name="res"></param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
            // The primary key, parent key and amounts column names are required for every result
            // type.
            ValidationUtil.ValidateRequiredStringProperty(res,PrimaryKeyColumnName,MorphText.PropPrimaryKeyName, false);
            ValidationUtil.ValidateRequiredStringProperty(res,ParentKeyColumnName,MorphText.PropParentKeyName, false);
            ValidationUtil.ValidateRequiredStringProperty(res,AmountsColumnName,MorphText.PropAmountsColumnName, false);
            // A new column name is required only when results go to a new column. With
            // UpdateColumn an empty NewColumnName passes.
            if (ResultType == RollUpResultType.NewColumn)
            {
                ValidationUtil.ValidateRequiredStringProperty(res,NewColumnName,MorphText.PropNewColumnName, false);
            }
        }

		/// <summary>
		/// Gets a string describing the current action
		/// </summary>
		public override string Description
		{
			get
			{
                if (ArePropertiesValid) {
                    // Only the amounts column appears in the short description; the key columns
                    // appear in the generated documentation.
                    return MorphText.DescRollUp+ContractsUtil.ColumnName(AmountsColumnName);
                }

				return null;
            }
		}

        /// <summary>
        /// Collect the column names referenced in the action.
        /// </summary>
        public override void CollectColumnNames()
        {
        	// The key and amounts columns are always referenced. The new column is referenced only
        	// when it will be created, so an unused leftover name is not reported.
        	CollectColumnNames(PrimaryKeyColumnName, ParentKeyColumnName, AmountsColumnName);
            if (ResultType == RollUpResultType.NewColumn)
            {
                CollectColumnNames(NewColumnName);
            }
        }

        /// <summary>
        /// read the properties of this action from xml
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            PrimaryKeyColumnName = XmlUtil.GetXAttributeValue(data, MorphText.PropPrimaryKeyName, true, false);
            ParentKeyColumnName = XmlUtil.GetXAttributeValue(data, MorphText.PropParentKeyName, true, false);
            // The amounts column is stored under the general column-name attribute, and Save uses
            // that same key.
            AmountsColumnName = XmlUtil.GetXAttributeValue(data, MorphText.PropColumnName, true, false);
            // ResultType must be read before the check below, because it decides whether
            // NewColumnName is read at all.
            ResultType = XmlUtil.GetXAttributeEnumValue(data, MorphText.PropLoadOption, RollUpResultType.UpdateColumn);
            if (ResultType == RollUpResultType.NewColumn)
            {
                // With UpdateColumn this is skipped, and NewColumnName keeps its existing value.
                NewColumnName = XmlUtil.GetXAttributeValue(data, MorphText.PropNewColumnName, true, false);
            }
        }

        /// <summary>
        /// save this action to xml
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res,MorphText.PropPrimaryKeyName,PrimaryKeyColumnName, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res,MorphText.PropParentKeyName,ParentKeyColumnName, false);
            XmlUtil.AddStringAttributeIfNotEmpty(res,MorphText.PropColumnName,AmountsColumnName, false);
            // ResultType is always written, so a reload reads the stored value instead of falling
            // back to UpdateColumn.
            res.Add(XmlUtil.CreateAttribute(MorphText.PropLoadOption,ResultType));
            if (ResultType == RollUpResultType.NewColumn)
            {
                // With UpdateColumn any new column name is not written, so it is gone after a save
                // and reload, although Clone still copies it.
                XmlUtil.AddStringAttributeIfNotEmpty(res,MorphText.PropNewColumnName,NewColumnName, false);
            }
            return res;
        }

        /// <summary>
        /// clone this action
        /// </summary>
        /// <returns></returns>
        public override ActionBase Clone()
        {
            // All five settings are copied. They are strings and an enum, so plain assignment
            // gives the copy values that edits to this action cannot change.
            RollUpAction res = base.Clone<RollUpAction>();
            res.PrimaryKeyColumnName = PrimaryKeyColumnName;
            res.ParentKeyColumnName = ParentKeyColumnName;
            res.AmountsColumnName = AmountsColumnName;
            res.ResultType=ResultType;
            res.NewColumnName=NewColumnName;
            return res;
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">
        /// The step to add documentation to.
        /// </param>
        public override void GenerateDocumentation(Step step, Appendices appendices,DataConnectorCollection sharedDataConnectors) {
            step.Description.AddText(MorphText.DocDocumentationActionRollUp
                + ContractsUtil.ColumnName(AmountsColumnName) + MorphText.DocRollUpDescriptionQualify
                + ContractsUtil.ColumnName(PrimaryKeyColumnName) + MorphText.DocRollUpDescriptionPkReference
                + ContractsUtil.ColumnName(ParentKeyColumnName) + MorphText.DocEnd, null);

            // UpdateColumn adds one sentence and returns. NewColumn adds a sentence naming the new
            // column. Any other result type adds nothing after the opening sentence.
            if (ResultType==RollUpResultType.UpdateColumn) {
                step.Description.AddText(MorphText.DocRollUpDescriptionWriteResultToSameNamed,null);
                return;
            }
            if (ResultType==RollUpResultType.NewColumn) {
                step.Description.AddText(MorphText.DocRollUpDescriptionWriteResultToNewColumn+ContractsUtil.ColumnName(NewColumnName)+MorphText.DocEnd,null);
            }
        }
    }
}
