/*
 * Shows a RunModel built from either a module or a single action, with the control itself as its
 * DataContext. State and view updates for an action go to the RunModelItemControl whose
 * ObjectState's ModelObject is the action's Parent. Updates that arrive before the control is
 * loaded are queued instead, then replayed from OnLoaded once the item containers exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class RunModelLog : UserControl
    {
        /// <summary>
        /// Queued states are keyed by action, so a later update for the same action replaces the
        /// earlier one and only the last state is replayed.
        /// </summary>
        private Dictionary<ActionBase, OperationState> pendingStates = new Dictionary<ActionBase, OperationState>();
        /// <summary>
        /// A set is used so that each action's view refresh is queued at most once.
        /// </summary>
        private HashSet<ActionBase> pendingViews = new HashSet<ActionBase>();

        public RunModelLog()
        {
            this.InitializeComponent();
            this.DataContext = (object)this;
        }

        public RunModel RunModelState { get; private set; }

        /// <summary>
        /// Replays queued updates once the item containers exist. The state queue is cleared
        /// afterwards.
        /// </summary>
        private void
        OnLoaded(object d, RoutedEventArgs e)
        {
            foreach (KeyValuePair<ActionBase, OperationState> keyValuePair in this.pendingStates)
                this.UpdateActionState(keyValuePair.Key, keyValuePair.Value);
            this.pendingStates.Clear();
            foreach (ActionBase action in this.pendingViews)
                this.UpdateActionView(action);
        }

        /// <summary>
        /// Replacing RunModelState does not touch the queued updates.
        /// </summary>
        public void ShowModule(Module d) => this.RunModelState = new RunModel(d);

        public void ShowAction(ActionBase d) => this.RunModelState = new RunModel(d);

        public void
        UpdateActionState(ActionBase d, OperationState e)
        {
            ActionBase action = d;
            if (this.IsLoaded)
            {
                // SingleOrDefault throws if more than one ObjectState has this parent.
                ObjectState objectState = Enumerable.SingleOrDefault<ObjectState>((IEnumerable<ObjectState>)this.RunModelState.ObjectStates, (Func<ObjectState, bool>)(s => s.ModelObject == action.Parent));
                RunModelItemControl itemControl = WpfUtil.FindItemControl<RunModelItemControl>((ItemsControl)this.ItemsHost, (object)objectState, LocalizedStrings.Get(977341885), false);
                // When no item control is found, the update is dropped without being queued.
                if (itemControl == null)
                    return;
                itemControl.UpdateActionState(action, e);
            }
            else
            {
                // This keeps only the newest state for an action that is still waiting for load.
                if (this.pendingStates.ContainsKey(action))
                    this.pendingStates[action] = e;
                else
                    this.pendingStates.Add(action, e);
            }
        }

        public void
        UpdateActionView(ActionBase d)
        {
            ActionBase action = d;
            if (this.IsLoaded)
            {
                // The lookup matches UpdateActionState: the object state is found by the action's
                // Parent, and then its generated container.
                ObjectState objectState = Enumerable.SingleOrDefault<ObjectState>((IEnumerable<ObjectState>)this.RunModelState.ObjectStates, (Func<ObjectState, bool>)(s => s.ModelObject == action.Parent));
                RunModelItemControl itemControl = WpfUtil.FindItemControl<RunModelItemControl>((ItemsControl)this.ItemsHost, (object)objectState, LocalizedStrings.Get(977341885), false);
                if (itemControl == null)
                    return;
                itemControl.UpdateActionView(action);
            }
            else
            {
                // An action that is already queued is not added a second time.
                if (this.pendingViews.Contains(action))
                    return;
                this.pendingViews.Add(action);
            }
        }
    }
}
