/*
 * Describes an action that creates an issue on a board, holding board, type, state, subject, an
 * optional due date, an assignee, attachments and a policy for already open issues. Flags gate
 * several members in many places: UseDueDate decides whether the due date is validated, collected,
 * saved and read, and the UseIdempotencyKey option does the same for IdempotencyKey, so these
 * methods must keep their guards in step. Each instance generates its own key in the constructor,
 * which saving and reading persist and cloning copies, and GetEffectiveIdempotencyKey picks the
 * key that applies under the chosen policy. GetIssueDescription builds the runtime description
 * from parameters and, optionally, the first input row.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions;
using Table = Morph.CSContracts.Documentation.Table;

[ActionCategory("Workflow", new[] { "Internal" })]
[DisplayName("Raise issue"), HelpTopic("raiseissue"), MiniHelp("Create a new issue in a board.")]
[ActionCapabilityAttribute(ActionCapability.CreateIssue), SystemAttribute(new[] { KnownSystem.TordaNixServer })]
public class RaiseIssueAction : ActionBase {
	// Name of the extra column reported by CollectColumnNames and named in the documentation when
	// AppendColumnWithIssueCode is set.
	public const string IssueCodeColumnName = "Issue ID";

	public RaiseIssueAction() : base(1, 1) {
		Board = new TypifiedNamedValue();
		IssueType = new TypifiedNamedValue();
		IssueState = new TypifiedNamedValue();
		Subject = new TypifiedText(TypifiedTextType.Text);
		DueDate = new TypifiedDate(TypifiedDateType.Date);
		// Assignee starts as the None value rather than null, and ReadOverride falls back to the
		// same value when the element is absent.
		Assignee = ServerUserDefinition.None;
		Attachments = new IssueAttachmentDefinitionCollection();
		IdempotencyKey = new TypifiedText(TypifiedTextType.Text);
		// A fresh GUID per constructed instance, prefixed with "TordaNix-";
		// GetEffectiveIdempotencyKey returns it under the No option.
		idempotencyKeyForActionInstance = $"TordaNix-{Guid.NewGuid()}";
	}

	public TypifiedNamedValue Board { get; set; }

	public TypifiedNamedValue IssueType { get; set; }

	public TypifiedNamedValue IssueState { get; set; }

	public TypifiedText Subject { get; set; }

	public string IssueDescription { get; set; } = string.Empty;

	public bool AddFirstRowBelowDescription { get; set; }

	public bool UseDueDate { get; set; }

	public TypifiedDate DueDate { get; set; }

	public ServerUserDefinition Assignee { get; set; }

	public IssueAttachmentDefinitionCollection Attachments { get; set; }

	public bool AppendColumnWithIssueCode { get; set; }

	public RaiseAlreadyOpenIssueOption RaiseAlreadyOpenIssueOption { get; set; }

	public TypifiedText IdempotencyKey { get; set; }

	// Kept as a private property so nameof gives the attribute name that Save writes and
	// ReadOverride reads back.
	private string idempotencyKeyForActionInstance { get; set; }

	protected override void ValidatePropertiesOverride(ErrorCollection res) {
		Board.ValidateProperties(res, "The 'Board' property", Module.Parameters, FirstInput);
		IssueType.ValidateProperties(res, "The 'Issue Type' property", Module.Parameters, FirstInput);
		IssueState.ValidateProperties(res, "The 'Issue State' property", Module.Parameters, FirstInput);
		Assignee?.ValidateProperties(res, "The 'Assignee' property", Module.Parameters, FirstInput);
		Subject.ValidateProperties(res, "The 'Subject' property", true, Module.Parameters, FirstInput);
		// The due date is only checked when UseDueDate is set.
		if(UseDueDate)
			DueDate.ValidateProperties(res, "The 'Due date' property", true, Module.Parameters, FirstInput);
		Attachments.ValidateProperties(res, Module.Parameters, FirstInput);
		// The idempotency key is required only under the UseIdempotencyKey option, the same
		// condition under which Save writes it and ReadOverride reads it.
		if(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UseIdempotencyKey)
			IdempotencyKey.ValidateProperties(res, "The 'Idempotency key' property", true, Module.Parameters, FirstInput);
	}

	public override string Description {
		get {
			if(!ArePropertiesValid)
				return null;
			return $"Raise issue in #{Board.ToString("Board", "{name}")}";
		}
	}

	public override void CollectParameterNames() {
		Board.CollectParameterNames(RefParameterNames);
		IssueType.CollectParameterNames(RefParameterNames);
		IssueState.CollectParameterNames(RefParameterNames);
		Assignee.CollectParameterNames(RefParameterNames);
		Subject.CollectParameterNames(RefParameterNames);
		if(UseDueDate)
			DueDate.CollectParameterNames(RefParameterNames);
		// The free-text description has no typed wrapper, so its parameter references are pulled
		// out of the text template and passed to the base overload.
		CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(IssueDescription));
		Attachments.CollectParameterNames(RefParameterNames);
		if(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UseIdempotencyKey)
			IdempotencyKey.CollectParameterNames(RefParameterNames);
	}

	public override void CollectColumnNames() {
		Board.CollectColumnNames(RefColumnNames);
		IssueType.CollectColumnNames(RefColumnNames);
		IssueState.CollectColumnNames(RefColumnNames);
		Assignee.CollectColumnNames(RefColumnNames);
		Subject.CollectColumnNames(RefColumnNames);
		if(UseDueDate)
			DueDate.CollectColumnNames(RefColumnNames);
		Attachments.CollectColumnNames(RefColumnNames);
		if(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UseIdempotencyKey)
			IdempotencyKey.CollectColumnNames(RefColumnNames);
		// The issue code column name joins the referenced columns only when the append option is
		// on.
		if(AppendColumnWithIssueCode)
			CollectColumnNames(IssueCodeColumnName);
	}

	public override void ReadOverride(XElement data) {
		Board.Read(data.Element("Board"));
		IssueType.Read(data.Element("IssueType"));
		IssueState.Read(data.Element("IssueState"));
		Subject.Read(data.Element("Subject"));
		// The element's presence decides the assignee: a new definition is read from it, otherwise
		// the None value replaces whatever assignee was held before.
		if(data.Element("Assignee") != null) {
			Assignee = new ServerUserDefinition();
			Assignee.Read(data.Element("Assignee"));
		} else
			Assignee = ServerUserDefinition.None;

		// A missing attribute gives null; an empty description is accepted.
		IssueDescription = XmlUtil.GetXAttributeValue(data, "IssueDescription", returnEmptyStringIfNotFound: false);
		AddFirstRowBelowDescription = XmlUtil.GetXAttributeBoolValue(data, nameof(AddFirstRowBelowDescription), false);
		UseDueDate = XmlUtil.GetXAttributeBoolValue(data, nameof(UseDueDate), false);
		// Save writes DueDate whenever UseDueDate is set; this read follows the same flag.
		if(UseDueDate)
			DueDate.Read(data.Element(nameof(DueDate)));
		Attachments.Read(data.Element(nameof(Attachments)));
		AppendColumnWithIssueCode = XmlUtil.GetXAttributeBoolValue(data, nameof(AppendColumnWithIssueCode), false);
		// A missing attribute means No, which makes GetEffectiveIdempotencyKey return the instance
		// key.
		RaiseAlreadyOpenIssueOption = XmlUtil.GetXAttributeEnumValue(data, nameof(RaiseAlreadyOpenIssueOption), CSContracts.RaiseAlreadyOpenIssueOption.No);
		if(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UseIdempotencyKey)
			IdempotencyKey.Read(data.Element(nameof(IdempotencyKey)));
		// It replaces the key generated in the constructor, so a reloaded action keeps its
		// original instance key (null when the attribute is missing).
		idempotencyKeyForActionInstance = XmlUtil.GetXAttributeValue(data, nameof(idempotencyKeyForActionInstance), returnEmptyStringIfNotFound: false);
	}

	public override XElement Save(string name) {
		XElement res = base.Save(name);
		res.Add(
			Board.Save("Board"),
			IssueType.Save("IssueType"),
			IssueState.Save("IssueState"),
			Subject.Save("Subject"),
			XmlUtil.CreateAttribute("IssueDescription", IssueDescription),
			XmlUtil.CreateAttribute(nameof(AddFirstRowBelowDescription), AddFirstRowBelowDescription),
			XmlUtil.CreateAttribute(nameof(UseDueDate), UseDueDate)
		);
		res.Add(Assignee.Save("Assignee"));
		if(UseDueDate)
			res.Add(DueDate.Save(nameof(DueDate)));
		res.Add(Attachments.Save(nameof(Attachments)));
		res.Add(
			XmlUtil.CreateAttribute(nameof(AppendColumnWithIssueCode), AppendColumnWithIssueCode),
			XmlUtil.CreateAttribute(nameof(RaiseAlreadyOpenIssueOption), RaiseAlreadyOpenIssueOption)
		);
		if(RaiseAlreadyOpenIssueOption == RaiseAlreadyOpenIssueOption.UseIdempotencyKey)
			res.Add(IdempotencyKey.Save(nameof(IdempotencyKey)));
		// Written for every option, so the instance key survives a save and reload even if the No
		// option is chosen only later.
		XmlUtil.AddAttribute(res, nameof(idempotencyKeyForActionInstance), idempotencyKeyForActionInstance);
		return res;
	}

	public override bool CausesSideEffects { get { return true; } }

	public override ActionBase Clone() {
		RaiseIssueAction res = base.Clone<RaiseIssueAction>();
		res.Board = Board.Clone();
		res.IssueType = IssueType.Clone();
		res.IssueState = IssueState.Clone();
		res.Assignee = Assignee.Clone();
		res.Subject = Subject.Clone();
		res.IssueDescription = IssueDescription;
		res.AddFirstRowBelowDescription = AddFirstRowBelowDescription;
		res.UseDueDate = UseDueDate;
		res.DueDate = DueDate.Clone();
		res.Attachments = Attachments.Clone();
		res.AppendColumnWithIssueCode = AppendColumnWithIssueCode;
		res.RaiseAlreadyOpenIssueOption = RaiseAlreadyOpenIssueOption;
		res.IdempotencyKey = IdempotencyKey.Clone();
		// The clone carries the same instance key as the source, so under the No option both yield
		// the same effective key.
		res.idempotencyKeyForActionInstance = idempotencyKeyForActionInstance;
		return res;
	}

	public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors) {
		step.Description.AddText($"Raise issue in #{Board.ToString("Board", "{name}")}");
		// The assignee paragraph appears only for a non-null assignee that reports IsSome.
		if(Assignee?.IsSome() ?? false)
			step.AddParagraph($"Assign to user {Assignee.ToString("User")}.");

		step.AddParagraph(
			$"Subject goes from {Subject.ToString("Subject", "ACTUAL VALUE")}, " +
			$"#type goes from {IssueType.ToString("Type", "ACTUAL VALUE")}, " +
			$"#state goes from {IssueState.ToString("State", "ACTUAL VALUE")}"
		);
		if(UseDueDate)
			step.AddParagraph($"#due date goes from {DueDate.ToString("ACTUAL VALUE")}.");

		if(!string.IsNullOrEmpty(IssueDescription))
			step.AddParagraph($"The issue description reads: {IssueDescription}");

		if(!CollectionUtil.IsListNullOrEmpty(Attachments)) {
			step.AddParagraph("Add attachments:");
			foreach(IssueAttachmentDefinition attachment in Attachments) {
				step.AddParagraph($"{EnumUtil.GetEnumDescription(attachment.Type)}: {attachment.DisplayName}.");
				// Only catalog assets and server tasks get a parameter table, and only when their
				// parameter list is non-empty; other attachments get just the name line.
				if(attachment.Type == IssueAttachmentType.CatalogAsset && !CollectionUtil.IsListNullOrEmpty(attachment.AssetParameters)) {
					step.AddParagraph("The asset should be created with following parameters:");
					// generate table
					Table assetTable = new Table(2);
					assetTable.AddRow("Name", "Value");
					foreach(var param in attachment.AssetParameters)
						assetTable.AddRow(param.ParameterName, param.Value.ToString("Value", "ACTUAL VALUE"));
					step.Items.Add(assetTable);
				} else if(attachment.Type == IssueAttachmentType.ServerTask && !CollectionUtil.IsListNullOrEmpty(attachment.ServerTaskParameters)) {
					step.AddParagraph("Pass following parameters to the task:");
					// generate table
					Table stpTable = new Table(2);
					stpTable.AddRow("Name", "Value");
					foreach(var param in attachment.ServerTaskParameters)
						stpTable.AddRow(param.Name, param.Value.ToString("Value", "ACTUAL VALUE"));
					step.Items.Add(stpTable);
				}
			}
		}
		string additionalRequirements;
		switch(RaiseAlreadyOpenIssueOption) {
			case RaiseAlreadyOpenIssueOption.No:
				additionalRequirements = "do not raise a new issue if there are already open ones with the same subject";
				break;
			case RaiseAlreadyOpenIssueOption.Yes:
				additionalRequirements = "always raise a new issue";
				break;
			// Reached by UseIdempotencyKey and by any other value that is neither No nor Yes.
			default:
				additionalRequirements = "raise a new issue only if there are no open issues with the same subject and the workflow run used a new idempotency key, which is a hash value computed based on the value from the " +
					IdempotencyKey.ToString(string.Empty, "ACTUAL VALUE", false, string.Empty) + " property";
				break;
		}
		// Extra clauses are joined with leading commas, e.g. "always raise a new issue, write the
		// created issue code to the 'Issue ID' column" before the closing period.
		if(AppendColumnWithIssueCode)
			additionalRequirements += $", write the created issue code to the '{IssueCodeColumnName}' column";
		if(AddFirstRowBelowDescription)
			additionalRequirements += $", add a row labelled with each column name followed by its first value to the issue description";
		step.AddParagraph($"Additional requirements: {additionalRequirements}.");
	}

	// Maps the policy to a key: No returns the per-instance key, Yes returns an empty string,
	// UseIdempotencyKey evaluates the configured text against this action, and any other value
	// throws ArgumentOutOfRangeException.
	public string GetEffectiveIdempotencyKey() {
		switch(RaiseAlreadyOpenIssueOption) {
			case RaiseAlreadyOpenIssueOption.No:
				return idempotencyKeyForActionInstance;
			case RaiseAlreadyOpenIssueOption.Yes:
				return string.Empty;
			case RaiseAlreadyOpenIssueOption.UseIdempotencyKey:
				return IdempotencyKey.GetTextValue(this);
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	// Resolves parameters in IssueDescription first, so the result has them inserted even when the
	// first-row block is off or the input has no columns; only then does it append one "name:
	// value" line per input column.
	public string GetIssueDescription(ParameterCollection parameters, System.Threading.CancellationToken token) {
		// The first input must already hold a dataset; calling this before execution throws
		// ArgumentNullException.
		var inputDataset = FirstInput.Dataset;
		if(inputDataset == null)
			throw new ArgumentNullException(nameof(inputDataset), $"Attempt to get the first input before this action was executed.");

		// 1. Resolve parameters
		string issueDescription = parameters.InsertInText(IssueDescription, true, null);

		// 2. Skip if disabled or no columns
		if(!AddFirstRowBelowDescription || inputDataset.Width == 0)
			return issueDescription;

		// 3. Instantiate StringBuilder
		StringBuilder issueDescriptionSb = new StringBuilder(issueDescription.Length + inputDataset.Width * 64); // Estimated
		// An empty or whitespace-only description gets no separating line break, so the first
		// column line follows it directly.
		issueDescriptionSb.Append(issueDescription);

		// 4. Append a line break before inserting the text block
		if(!string.IsNullOrWhiteSpace(issueDescription))
			issueDescriptionSb.AppendLine();

		// 5. Build a single text block containing columns and values of the first row
		bool hasRows = inputDataset.Length > 0;
		// For example, description "Check" with columns A and B whose first row holds 1 and x
		// gives "Check", then "A: 1" and "B: x", each on its own line ending in a line break; with
		// zero rows the lines read "A: " and "B: ".
		foreach(var column in inputDataset.Fields) {
			// check for cancellation
			token.ThrowIfCancellationRequested();
			// append column name
			issueDescriptionSb.Append(column.Name);
			// append column name delimiter
			issueDescriptionSb.Append(": ");
			// append the first value in the column (only if the dataset has rows)
			if(hasRows) {
				// Index 0 is read only after hasRows confirmed at least one row, and the item's
				// Content is appended unchanged.
				string firstValueAsString = column.Column.GetItem(0).Content;
				issueDescriptionSb.Append(firstValueAsString);
			}
			// append a line break
			issueDescriptionSb.AppendLine();
		}
		// 6. Return the final text block
		return issueDescriptionSb.ToString();
	}
}
