/*
 * Defines the workflow step that records a to-do row, with text, an optional assignee, an optional
 * due date and extra columns. Validation limits the assignee's length, checks the due date only
 * when it is enabled, and checks column names. The properties are saved to and read from XML
 * attributes plus a Columns child element. DocumentationRowNumber, set from outside, numbers the
 * row both in the step's prose and in the five-cell table row from GenerateDocumentation.
 */
using System;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Settings;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("To-do")]
	[HelpTopic("todo")]
	[MiniHelp("Describe a todo: action(s) that should be added to the workflow at this step. Optionally, give it a deadline.")]
	[ActionCategory("Workflow", "Internal")]
	[ActionCapability(ActionCapability.Todo)]
	public class ToDoAction : ActionBase
	{
		#region Action Properties

		private string _text = string.Empty;
		private bool _useAssignTo;
		private string _assignTo = string.Empty;
		private bool _useDueDate = false;
		/// <summary>
		/// Defaults to the moment of construction, so a new action starts with today as its due
		/// date even while UseDueDate is false.
		/// </summary>
		private DateTime? _dueDate = DateTime.Now;
		private NamePairCollection _columns = new NamePairCollection();
		private bool _dummyValuesEnabled;

		public ToDoAction() : base(1, 1)
		{
			this.IsEdited = true;
		}

		/// <summary>
		/// Message to appear in the list of todos
		/// </summary>
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public bool UseAssignTo
		{
			get { return _useAssignTo; }
			set { _useAssignTo = value; }
		}

		public string AssignTo
		{
			get { return _assignTo; }
			set { _assignTo = value; }
		}

		public bool UseDueDate
		{
			get { return _useDueDate; }
			set { _useDueDate = value; }
		}

		public DateTime? DueDate
		{
			get { return _dueDate; }
			set { _dueDate = value; }
		}

		/// <summary>
		/// Other columns in the workflow to write to the TODO list.
		/// </summary>
		public NamePairCollection Columns
		{
			get { return _columns; }
			set { _columns = value; }
		}

		public bool DummyValuesEnabled
		{
			get { return _dummyValuesEnabled; }
			set { _dummyValuesEnabled = value; }
		}

		#endregion

		#region Validation

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// The 50-character limit applies whether or not UseAssignTo is set.
			if (this.AssignTo.Length > 50)
				res.AddError(new InvalidPropertyValueError("Assign To", $"User name exceeds maximum of 50 characters"));
			if (this.UseDueDate)
				ValidationUtil.ValidateRequiredDateTimeProperty(res, this.DueDate, "Due Date");

			foreach (NamePair column in this.Columns)
			{
				if (string.IsNullOrWhiteSpace(column.Name1))
				{
					res.AddError(new MissingPropertyValueError("Column name", null));
					// Stops at the first blank column name, so later columns are not checked at
					// all in that pass.
					return;
				}
				ValidationUtil.ValidateColumnName(res, column.Name1, "Column name");
			}
		}

		#endregion

		#region Description

		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					string msg = "Add to-do";
					// The assignee shows whenever AssignTo has text, independent of UseAssignTo.
					// The text is cut to 20 characters, e.g. "Add to-do to Sam: " followed by the
					// shortened text.
					if (!string.IsNullOrWhiteSpace(this.AssignTo))
					{
						msg += " to " + this.AssignTo;
					}
					msg += ": " + this.Text.AbbreviateWithEllipsis(20);
					return msg;
				}
				return null;
			}
		}

		#endregion

		#region SCW

		public override void ReadOverride(XElement data)
		{
			this.Columns.Read(data.Element(SerializationNames.Columns));
			this.Text = data.GetXAttributeValue(SerializationNames.Text);
			this.UseAssignTo = data.GetXAttributeBoolValue(SerializationNames.UseAssignTo, false);
			this.AssignTo = data.GetXAttributeValue(SerializationNames.AssignTo);
			this.UseDueDate = data.GetXAttributeBoolValue(SerializationNames.UseDueDate, false);
			this.DueDate = data.GetXAttributeDateTimeValue(SerializationNames.DueDate);
			this.DummyValuesEnabled = data.GetXAttributeBoolValue(SerializationNames.DummyValuesEnabled, false);
		}

		public override XElement Save(string name)
		{
			var root = base.Save(name);
			root.Add(
			    XmlUtil.CreateAttribute(SerializationNames.Text, this.Text),
				XmlUtil.CreateAttribute(SerializationNames.UseAssignTo, this.UseAssignTo),
				XmlUtil.CreateAttribute(SerializationNames.AssignTo, this.AssignTo),
				XmlUtil.CreateAttribute(SerializationNames.UseDueDate, this.UseDueDate),
				XmlUtil.CreateAttribute(SerializationNames.DueDate, this.DueDate.GetValueOrDefault()),
				XmlUtil.CreateAttribute(SerializationNames.DummyValuesEnabled, this.DummyValuesEnabled),
				this.Columns.Save(SerializationNames.Columns)
				);
			return root;
		}
		#endregion

		public override ActionBase Clone()
		{
			var clone = this.Clone<ToDoAction>();
			clone.DueDate = DueDate;
			clone.AssignTo = AssignTo;
			clone.DummyValuesEnabled = DummyValuesEnabled;
			// The collection is cloned so that editing the copy's columns does not change this
			// action's columns.
			clone.Columns = Columns.Clone();
			clone.Text = Text;
			clone.UseAssignTo = UseAssignTo;
			clone.UseDueDate = UseDueDate;
			return clone;
		}

		#region Documentation

		public const string IdColumnName = "Id";
		public const string ModuleColumnName = "Module";
		public const string AssignToColumnName = "Assigned To";
		public const string DescriptionColumnName = "Description";
		public const string DueDateColumnName = "Due Date";

		public int? DocumentationRowNumber { get; set; }

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("At this point the migration will write a row to the ");
			// The row number is empty in the text if DocumentationRowNumber was never set.
			step.Description.AddText($"TODO #{DocumentationRowNumber}", "this step in your ToDo list");
			step.Description.AddText(" table.");
		}

		public ParagraphItemBase[] GenerateDocumentation()
		{
			// The cells are, in order: row number, module name, to-do text, assignee and due date.
			var results = new ParagraphItemBase[5];
			results[0] = new Text($"{this.DocumentationRowNumber}");
			results[1] = new Text(this.Module.Name);
			results[2] = new Text(this.Text);
			results[3] = new Text(this.AssignTo);
			// highlight due dates in the past in red
			results[4] = !this.UseDueDate ? new Text(string.Empty) : (this.DueDate < DateTime.Now) ? new ErrorText(this.DueDate?.ToString("d")) : new Text(this.DueDate?.ToString("d"));
			return results;
		}
		#endregion
	}
}
