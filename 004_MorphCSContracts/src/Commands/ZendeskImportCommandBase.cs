/*
 * Abstract base for Zendesk import commands. It keeps the owning ImportZendeskAction, set once by
 * the constructor, exposes that action's FirstInput, and presents the action as ActionBase through
 * IActionCommand. Parameter and column collection and validation default to doing nothing.
 * Subclasses must supply the description, documentation, XML Read and Save, and Clone.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Computations;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands;

public abstract class ZendeskImportCommandBase : IActionCommand
{
	private ImportZendeskAction action;

	public ImportZendeskAction Action => action;

	/// <summary>
	/// This is null when no action was given.
	/// </summary>
	public MetaDataset FirstInput => Action?.FirstInput;

	ActionBase IActionCommand.Action => Action;

	public abstract string GetDescription();

	public virtual void CollectParameterNames(List<string> refParameterNames)
	{
	}

	public virtual void CollectColumnNames(List<string> refColumnNames)
	{
	}

	public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
	}

	public abstract void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors);

	public abstract void Read(XElement data);

	public abstract XElement Save(string name);

	/// <summary>
	/// Clone takes the target action, so the copy is bound to its new owner rather than to this
	/// command's action.
	/// </summary>
	public abstract ZendeskImportCommandBase Clone(ImportZendeskAction action);

	protected ZendeskImportCommandBase(ImportZendeskAction action)
	{
		SetAction(action);
	}

	private void SetAction(ImportZendeskAction newAction)
	{
		action = newAction;
	}
}
