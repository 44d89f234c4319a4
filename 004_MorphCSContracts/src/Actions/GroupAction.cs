/*
 * Holds the settings of a step that writes a group value into a column when a lookup column's
 * value is in a chosen set of values, or when it is not in the set if GroupAllButSelected is set.
 * The group value is either a constant or an expression, and AddReplaceColumn decides whether the
 * target column is new or existing. The class validates these settings, builds a short
 * description, reads and writes them as XML, clones them and describes them in generated
 * documentation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Group"), HelpTopic("group"), MiniHelp("Assign a group name (or flag) to selected column values.")]
    [ActionCategory("Transform", "Advanced")]
    [Capabilities.ActionCapabilityAttribute(Capabilities.ActionCapability.ReplaceValues)]
    public class GroupAction : ActionBase
    {
        /// <summary>
        /// Created in the constructor with this action as its owner and validated against the first
        /// input.
        /// </summary>
        AddReplaceColumn _addReplaceColumn;

        /// <summary>
        /// Gets or sets the column to update with the new value.
        /// </summary>
        public AddReplaceColumn AddReplaceColumn
        {
            get { return _addReplaceColumn; }
            set { _addReplaceColumn = value; }
        }

        TypifiedExpression _text;

        /// <summary>
        /// Gets or sets the value to use as the group.
		/// This could be a literal value (Constant) or an expression.
        /// </summary>
        public TypifiedExpression GroupValue
        {
            get { return _text; }
            set { _text = value; }
        }

        string _flagColumnName;

        /// <summary>
        /// Gets or sets the column whose values are looked up in the selected values.
        /// </summary>
        public string LookupColumnName
        {
            get { return _flagColumnName; }
            set { _flagColumnName = value; }
        }

        bool _flagAllButSelected;

        /// <summary>
        /// Indicates if the action should apply the selected flag to all other cells.
		/// If false, then it applies to cells in the selected set.
        /// </summary>
        public bool GroupAllButSelected
        {
            get { return _flagAllButSelected; }
            set { _flagAllButSelected = value; }
        }

        /// <summary>
        /// The set of values compared with the lookup column. Count and order drive the summary in
        /// Description.
        /// </summary>
        CellSet _cells;

        public CellSet Values
        {
            get { return _cells; }
            set { _cells = value; }
        }

        /// <summary>
        /// The defaults are a constant group value, an empty lookup column name that fails
        /// validation until it is set, an empty value set, and GroupAllButSelected false.
        /// </summary>
        public GroupAction() : base(1, 1)
        {
            GroupValue = new TypifiedExpression(TypifiedExpressionType.Constant);
            LookupColumnName = String.Empty;

            Values = new CellSet();

            AddReplaceColumn = new AddReplaceColumn(this);
        }

        /// <summary>
        /// Only the target column and the lookup column name are checked. GroupValue and Values are
        /// not validated, so an empty set passes.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            AddReplaceColumn.ValidateProperties(res, FirstInput, "AddReplaceColumn");
            ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "LookupColumnName");
        }

        /// <summary>
        /// Lists at most two values and counts the rest. For example, values A, B, C and D with
        /// constant X give "Update A, B and 2 others to X", while an empty set gives "Update no
        /// values to X". GroupAllButSelected is not reflected in this text.
        /// </summary>
        public override string? Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    string description = "Update ";

                    if (Values.Count == 0)
                    {
                        description += "no values";
                    }
                    else
                    {
                        description += ContractsUtil.CellValue(Values.First());

                        if (Values.Count > 1)
                        {
                            description += ", {0}".formatWith(ContractsUtil.CellValue(Values.ElementAt(1)));
                        }

                        if (Values.Count > 2)
                        {
                            description += " and {0} others".formatWith((Values.Count - 2).ToString());
                        }
                    }

                    description += " to {0}".formatWith(GroupValue.Type == TypifiedExpressionType.Constant ? GroupValue.Value : "the value of an expression");
        
                    return description;
                }

                return null;
            }
        }

        public override void CollectParameterNames()
        {
            GroupValue.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Reports both the lookup and target columns, plus any columns the group expression refers
        /// to.
        /// </summary>
        public override void CollectColumnNames()
        {
            CollectColumnNames(new string[] { LookupColumnName, AddReplaceColumn.ColumnName });
            GroupValue.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(System.Xml.Linq.XElement data)
        {
            AddReplaceColumn.Read(data.Element("AddReplaceColumn"));

            GroupValue.Read(data.Element("GroupValue"));
            LookupColumnName = data.GetXAttributeValue("LookupColumnName", true);

            // A missing attribute reads as false, which means the value is applied to matching
            // cells.
            GroupAllButSelected = data.GetXAttributeBoolValue("GroupAllButSelected", false);

            Values.Read(data.Element("Values"));
        }

        public override System.Xml.Linq.XElement Save(string name)
        {
            System.Xml.Linq.XElement actionElement = base.Save(name);

            actionElement.Add(AddReplaceColumn.Save("AddReplaceColumn"));
            actionElement.Add(GroupValue.Save("GroupValue"));

            // The attribute is omitted when the name is empty, which mirrors how ReadOverride
            // reads it back.
            actionElement.AddStringAttributeIfNotEmpty("LookupColumnName", LookupColumnName);

            actionElement.Add(GroupAllButSelected.CreateAttribute("GroupAllButSelected"));

            actionElement.Add(Values.Save("Values"));

            return actionElement;
        }

        /// <summary>
        /// The column definition, expression and value set are cloned, while the string and bool
        /// are plain value copies, so edits to the clone do not touch this action.
        /// </summary>
        public override ActionBase Clone()
        {
            GroupAction action = Clone<GroupAction>();

            action.AddReplaceColumn = AddReplaceColumn.Clone();
            action.GroupValue = GroupValue.Clone();
            action.LookupColumnName = LookupColumnName;
            action.GroupAllButSelected = GroupAllButSelected;

            action.Values = Values.Clone();

            return action;
        }

        /// <summary>
        /// Writes one sentence naming the target column, the value and the lookup condition, then
        /// lists every value in the set. When the group value is a constant, it also adds a "Group"
        /// paragraph showing that value.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("{0} column '{1}' ".formatWith(AddReplaceColumn.IsNewColumn ? "Add" : "Update",
                ContractsUtil.ColumnName(AddReplaceColumn.ColumnName)), null);
            step.Description.AddText(GroupValue.Type == TypifiedExpressionType.Constant ? GroupValue.Value : "the value of an expression", null);
            step.Description.AddText(" when " + ContractsUtil.ColumnName(LookupColumnName), null);
            step.Description.AddText(GroupAllButSelected ? " is not in the set" : " is in the set", null);
            step.Description.AddText(":", null);

            step.Items.Add(new List(ListType.Unordered, Values.ToStrings()));

            if (GroupValue.Type == TypifiedExpressionType.Constant)
            {
                step.Items.Add(new Paragraph(new Text("Group "), new ExpressionText(GroupValue.Value)));
            }
        }
    }
}
