#nullable enable

using Microsoft.FSharp.Core;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


/// <summary>
/// Base for command editors; subclasses show, collect and apply properties, while the optional
/// setters do nothing unless overridden.
/// </summary>
internal abstract class CommandEditorBase : UserControl
{

    private PowerBiCommandBase? cmd;
    private AppControlWatcher? watcher;
    private ActionContainer? actions;

    public abstract void ShowProperties();
    public abstract void GetPropertyChanges(NamedItemCollection p);
    public abstract void Apply();
  
    public CommandEditorBase(PowerBiCommandBase cmd)
    {
        SetCommand(cmd);
    }

    public PowerBiCommandBase? GetCommand()
    {
        return cmd;
    }

    private void SetCommand(PowerBiCommandBase node)
    {
       cmd = node;
    }
    
    public MetaDataset? GetMetaDataset()
    {
        return GetCommand()?.Action?.FirstInput;
    }
    public virtual void SetDataConnector(PowerBiDataConnector pi)
    {
        // do nothing
    }
    public virtual void SetMetaDataset(MetaDataset ds)
    {
        // do nothing
    }
    public virtual void CancelAsync()
    {
        // do nothing
    }
    
    /// <summary>
    /// Each call creates and attaches a new watcher over the current content; only the latest one
    /// is kept for HideLoading.
    /// </summary>
    public void ShowLoading(Action<EventArgs> validatedHandler)
    {
        watcher = new AppControlWatcher(
                new object[] { Content },
                validatedHandler,
                Array.Empty<string>());

        watcher.Attach();
    }

    /// <summary>
    /// Safe to call before ShowLoading, since a missing watcher is skipped.
    /// </summary>
    public void HideLoading()
    {
        watcher?.Detach();
    }

    public ActionContainer? GetActionContainer() => actions;

    /// <summary>
    /// Setting a container initializes its properties from the current content, so the content
    /// should be in place before this is called.
    /// </summary>
    public void SetActionContainer(ActionContainer? value)
    {
        actions = value;

        if (actions != null)
        {
            actions.AutoInitializeProperties(Content);
        }
    }
}

/// <summary>
/// Undoable move of actions from their current table into another table at a given position.
/// </summary>
internal sealed class MoveActionsToTableAction : WorkAreaAction
{

    private readonly List<ActionBase> _actions;
    private readonly Table t1;
    private readonly Table t2;
    private readonly Int32 n;
    private readonly Int32 p;
    private readonly Boolean isAllTransfered;
    private Dictionary<ActionBase, Table> map = null!;
    private readonly NamedItemCollection? dependents;
    private readonly Boolean isResult;

    /// <summary>
    /// The first action's table is taken as the source, so the list must not be empty and all
    /// actions are expected to come from that table.
    /// </summary>
    public MoveActionsToTableAction(List<ActionBase> actions, Int32 n, Table finalTableDesign, Int32 p)
    {
        _actions = actions;
        t1 = actions[0].Table;
        t2 = finalTableDesign;
        this.n = n;
        this.p = p;
        // When every action of the source table moves, undo has to move them back out and restore
        // the table's dependents and result status as well.
        isAllTransfered = actions.Count == t1.Actions.Count;
        // Each action's second table is captured now, before the move can change it, so undo can
        // restore it.
        _storeMapping();

        if (isAllTransfered)
        {
            // Dependents and result status are read only in the move-all case, because only then
            // does undo rebuild the source table.
            dependents = TableWorkspaceAction.FindDependents(t1);
            isResult = t1.Module.IsResultTable(t1);
        }
    }

    private void _storeMapping()
    {
        map = _actions.ToDictionary(action => action, action => action.SecondTable);
    }

    private void _applyMapping()
    {
        // Apply mapping
        foreach (var a in _actions)
        {
            a.SecondTable = map[a];
        }
    }
    /// <summary>
    /// Undo: links are restored first, then the actions return to the source table at their old
    /// position n.
    /// </summary>
    public override void Remove2()
    {
        _applyMapping();

        if (isAllTransfered)
        {
            GetWorkArea().MoveOutActions(_actions, t1);
            TableWorkspaceAction.NotifyAll(dependents);
        }
        else
        {               
            GetWorkArea().MoveActionsToTable(_actions, t1, n);
        }
        
        GetWorkArea().NavigateToTable(t1, null);

        // If the table is result table ...
        if (isResult)
        {
            // The result flag is set again on the source table, as it was before the move.
            t1.Module.ResultTable = new FSharpOption<Table>(t1);

            // Show set as result label
            GetWorkArea().ShowResultTableFlag();
        }
    }

    /// <summary>
    /// Redo navigates to the source table before moving the actions to the target at position p.
    /// </summary>
    public override void Restore()
    {
        GetWorkArea().NavigateToTable(t1, null);

        GetWorkArea().MoveActionsToTable(_actions, t2, p);
    }

    public override string Description
    {
        get
        {
            // One action is described by its name and location; any other count is described by
            // the number.
            if (_actions.Count != 1)
            {
                return $"{ResourceStrings.ResolveString(548437612)}{_actions.Count}{ResourceStrings.ResolveString(548436255)}{t2.Name}{ResourceStrings.ResolveString(548437600)}{p}";
            }
            return $"{ResourceStrings.ResolveString(548437507)}{_actions[0].DisplayNameAndLocation}{ResourceStrings.ResolveString(548436276)}{t2.Name}{ResourceStrings.ResolveString(548437552)}{p}";
        }
    }
}

/// <summary>
/// Editor for a between condition: two value editors with an inclusive check box each, laid out in
/// a single row of five columns.
/// </summary>
internal sealed class ConditionBetweenEditor : ConditionEditorBase
{
    private readonly Grid grid;
    private readonly ConditionValueEditor minInputDateTime;
    private readonly ConditionValueEditor maxInputDateTime;
    private readonly CheckBox includeMinInputCheckBox;
    private readonly CheckBox includeMaxInputCheckBox;

    public ConditionBetweenEditor(ConditionItemControl cond) : base(cond)
    {
        grid = new Grid();
        // Five auto-sized columns: min value, min check box, a text block between, max value, max
        // check box.
        WpfUtil.AddGridColumns(grid, new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto });
        Content = grid;

        minInputDateTime = ConditionValueEditor.CreateEditor(
            cond, false, true,
            MinValue_OnChanged,
            (s, e) => OnValidated(e),
            MinValue_OnReset,
            null,
            MinValue_OnError);
        WpfUtil.AddToGrid(minInputDateTime, grid, 0, 0, 1, 1);

        includeMinInputCheckBox = ControlFactory.CreateCheckBox(
            ResourceStrings.ResolveString(548578203),
            false,
            new Thickness(5, 10, 10, 10),
            null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            IncludeMinInputCheckBox_Toggled,
            IncludeMinInputCheckBox_Toggled);
        WpfUtil.AddToGrid(includeMinInputCheckBox, grid, 1, 0, 1, 1);

        WpfUtil.AddToGrid(
            ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548578187), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
            grid, 2, 0, 1, 1);

        maxInputDateTime = ConditionValueEditor.CreateEditor(
            cond, false, true,
            MaxVal_OnChanged,
            MaxVal_OnValidated,
            MaxVal_OnReset,
            null,
            (s, e) => OnErrorRaised(e));
        WpfUtil.AddToGrid(maxInputDateTime, grid, 3, 0, 1, 1);

        includeMaxInputCheckBox = ControlFactory.CreateCheckBox(
            ResourceStrings.ResolveString(548578203), false, new Thickness(5, 10, 10, 10), null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            IncludeMaxInputCheckBox_Toggled,
            IncludeMaxInputCheckBox_Toggled);
        WpfUtil.AddToGrid(includeMaxInputCheckBox, grid, 4, 0, 1, 1);
    }

    public ConditionBetween GetCondition3() => (ConditionBetween)GetCondition();

    public override void ShowProperties()
    {
        minInputDateTime.ConditionValue = GetCondition3().Min;
        maxInputDateTime.ConditionValue = GetCondition3().Max;

        includeMinInputCheckBox.IsChecked = GetCondition3().IsMinInclusive;
        includeMaxInputCheckBox.IsChecked = GetCondition3().IsMaxInclusive;
    }

    public override void MakeReadOnly(Boolean readOnly)
    {
        minInputDateTime.SetEditing(readOnly);
        maxInputDateTime.SetEditing(readOnly);

        includeMinInputCheckBox.IsEnabled = !readOnly;
        includeMaxInputCheckBox.IsEnabled = !readOnly;
    }

    public override void ValidateOverride(StringListEx errors)
    {
        errors.AddIfNotNullOrEmpty(minInputDateTime.GetValidationError(ResourceStrings.ResolveString(548578177)));
        errors.AddIfNotNullOrEmpty(maxInputDateTime.GetValidationError(ResourceStrings.ResolveString(548578221)));
    }

    public override ConditionValue[] GetValues() =>
        [
            minInputDateTime.ConditionValue,
            maxInputDateTime.ConditionValue
        ];

    /// <summary>
    /// An empty or null array leaves both values unchanged; with one element only the minimum is
    /// set.
    /// </summary>
    public override void SetValues(ConditionValue[] conditionValues)
    {
        if (!CollectionUtil.IsListNullOrEmpty(conditionValues))
        {
            // Values are copied into the editors' existing objects rather than replacing them,
            // then each editor reloads to show them.
            conditionValues[0].CopyTo(minInputDateTime.ConditionValue);
            minInputDateTime.ReloadValue();

            if (conditionValues.Length > 1)
            {
                conditionValues[1].CopyTo(maxInputDateTime.ConditionValue);
                maxInputDateTime.ReloadValue();
            }
        }
    }

    public override void ReloadValues()
    {
        minInputDateTime.SetOptionValues(GetContextItems());
        maxInputDateTime.SetOptionValues(GetContextItems());
    }

    private void MinValue_OnChanged(Object? sender, EventArgs e)
    {
        OnConditionChanged(e);
    }

    private void MinValue_OnReset(Object? sender, EventArgs e)
    {
        OnReset(e);
    }

    private void MinValue_OnError(Object? sender, ExceptionEventArgs2 e)
    {
        OnErrorRaised(e);
    }

    private void MaxVal_OnChanged(Object? sender, EventArgs e)
    {
        OnConditionChanged(e);
    }

    private void MaxVal_OnValidated(Object? sender, EventArgs e)
    {
        OnValidated(e);
    }

    private void MaxVal_OnReset(Object? sender, EventArgs e)
    {
        OnReset(e);
    }

    /// <summary>
    /// Changed is raised before the flag is written and Validated after, so listeners see the new
    /// flag only at validation.
    /// </summary>
    private void IncludeMinInputCheckBox_Toggled(Object sender, RoutedEventArgs e)
    {
        OnConditionChanged(EventArgs.Empty);
        // IsChecked is assumed non-null, which holds as long as the check box is not set to allow
        // a third state.
        GetCondition3().IsMinInclusive = includeMinInputCheckBox.IsChecked!.Value;
        OnValidated(EventArgs.Empty);
    }

    private void IncludeMaxInputCheckBox_Toggled(Object sender, RoutedEventArgs e)
    {
        OnConditionChanged(EventArgs.Empty);
        GetCondition3().IsMaxInclusive = includeMaxInputCheckBox.IsChecked!.Value;
        OnValidated(EventArgs.Empty);
    }
}
#nullable restore
