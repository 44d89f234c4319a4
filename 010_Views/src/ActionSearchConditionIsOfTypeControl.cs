/*
 * Search-condition row that picks one action type from all visible registered actions and stores
 * the chosen TypeName in an ActionSearchConditionIsOfType.
 */
using Morph.CSContracts.FindActions;
using Morph.Workflow.FindActions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

internal sealed class ActionSearchConditionIsOfTypeControl : SearchConditionRowBase
{
	private ActionTypeListControl actionTypeListBox;

	public ActionSearchConditionIsOfTypeControl(ActionSearchConditionBase condition)
		: base(condition)
	{
	}

	public ActionSearchConditionIsOfType GetCondition6()
	{
		return GetCondition() as ActionSearchConditionIsOfType;
	}

	protected override void BuildContent()
	{
		AddLabel(GetCondition().Name);
		actionTypeListBox = new ActionTypeListControl
		{
			Margin = new Thickness(5.0),
			Width = 300.0
		};
		AddElement(actionTypeListBox);
	}

	public override void LoadFromCondition()
	{
		InitializeActionType(GetCondition6().TypeName);
	}

	public override bool Validate()
	{
		return actionTypeListBox.EnsureSelected("ActSearchIsOfType", null);
	}

	public override void SaveToCondition()
	{
		GetCondition6().TypeName = CurrentActionType();
	}

	/// <summary>
	/// Returns null when nothing is selected, and SaveToCondition then stores that null.
	/// </summary>
	private string CurrentActionType()
	{
		return actionTypeListBox.GetCurrentSelection()?.TypeName;
	}

	/// <summary>
	/// A null or empty stored name gives no preselected item; otherwise an item built from the name
	/// alone marks the selection.
	/// </summary>
	private void InitializeActionType(string actionTypeName)
	{
		actionTypeListBox.SetItems(ActionTypeItems(), (!string.IsNullOrEmpty(actionTypeName)) ? new ActionTypeListItem(actionTypeName) : null);
	}

	private static List<ActionTypeListItem> ActionTypeItems()
	{
		// Rebuilt from the registry on each load and sorted by DisplayName.
		List<ActionTypeListItem> list = new List<ActionTypeListItem>();
		foreach (ActionInfo item in from a in ActionRegistry.GetVisibleActions()
			orderby a.DisplayName
			select a)
		{
			list.Add(new ActionTypeListItem(item.DisplayName, item.GetTypeName(), item.GetLabelWithArguments()));
		}
		return list;
	}
}
