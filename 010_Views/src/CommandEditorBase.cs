/*
 * Holds two types. One is an abstract editor control that keeps a command, a loading watcher over
 * its content and an action container that fills properties from that content, while subclasses
 * show, read and apply properties. The other is an undoable step that moves actions into a
 * destination table at a position. It records each action's SecondTable and, when the whole source
 * table moves, its dependents and result status, so Undo can put them back.
 */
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
        // The meta dataset is the first input of the command's action, and it is null when the
        // command or its action is missing.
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
    
    public void ShowLoading(Action<EventArgs> validatedHandler)
    {
        // Each call makes a new watcher over the current Content, and HideLoading detaches only
        // the latest one.
        watcher = new AppControlWatcher(
                new object[] { Content },
                validatedHandler,
                Array.Empty<string>());

        watcher.Attach();
    }

    public void HideLoading()
    {
        watcher?.Detach();
    }

    public ActionContainer? GetActionContainer() => actions;

    public void SetActionContainer(ActionContainer? value)
    {
        actions = value;

        if (actions != null)
        {
            // Properties are filled from Content on each non-null assignment, so Content must
            // already be in place.
            actions.AutoInitializeProperties(Content);
        }
    }
}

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

    public MoveActionsToTableAction(List<ActionBase> actions, Int32 n, Table finalTableDesign, Int32 p)
    {
        _actions = actions;
        // The source table comes from the first action, so an empty list throws here.
        t1 = actions[0].Table;
        t2 = finalTableDesign;
        this.n = n;
        this.p = p;
        // This is true when every action of the source table moves, for example 3 of 3.
        isAllTransfered = actions.Count == t1.Actions.Count;
        // SecondTable values are recorded at construction, before any move changes them, and
        // ToDictionary throws on a duplicate action.
        _storeMapping();

        if (isAllTransfered)
        {
            // Dependents and result status are captured only when the source table will be left
            // empty.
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
    public override void Undo()
    {
        // SecondTable links are restored before the actions move back.
        _applyMapping();

        if (isAllTransfered)
        {
            // When every action was moved, they are moved back out to t1 and the dependents are
            // notified; otherwise they are reinserted in t1 at position n.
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
            // The result-table state captured at construction is set again on t1, and its flag is
            // shown.
            t1.Module.ResultTable = new FSharpOption<Table>(t1);

            // Show set as result label
            GetWorkArea().ShowResultTableFlag();
        }
    }

    public override void Restore()
    {
        GetWorkArea().NavigateToTable(t1, null);

        // The move to t2 at position p is redone, and the saved SecondTable map is not applied.
        GetWorkArea().MoveActionsToTable(_actions, t2, p);
    }

    public override string Description
    {
        get
        {
            // Several actions are described by their count, and a single one by its display name
            // and location; both forms add the destination table name and position p.
            if (_actions.Count != 1)
            {
                return $"{ResourceStrings.ResolveString(548437612)}{_actions.Count}{ResourceStrings.ResolveString(548436255)}{t2.Name}{ResourceStrings.ResolveString(548437600)}{p}";
            }
            return $"{ResourceStrings.ResolveString(548437507)}{_actions[0].DisplayNameAndLocation}{ResourceStrings.ResolveString(548436276)}{t2.Name}{ResourceStrings.ResolveString(548437552)}{p}";
        }
    }
}
#nullable restore
