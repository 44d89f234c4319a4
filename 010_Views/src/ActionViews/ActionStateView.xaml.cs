/*
 * Keeps a run-state model built from either a module or a single action, and sends per-action
 * updates to the AddControlActionStrip item whose table state matches the action's table. Calls
 * made before the control is loaded are kept in two pending collections. OnAddControlLoaded
 * replays them through the same public methods and then empties the collections. Connector results
 * are replayed first, then the "not possible" refreshes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
    internal sealed partial class ActionStateView : UserControl
    {
        //-----------------------------------------------------------
        // PRIVATE MEMBERS
        //-----------------------------------------------------------
        private readonly Dictionary<ActionBase, ActionResult> _actionsForAddControlConnectorLater = new();
        /// <summary>
        /// Holds actions whose strip refresh arrived before loading; the dictionary above does the
        /// same for connector results. Both are replayed and cleared in OnAddControlLoaded.
        /// </summary>
        private readonly HashSet<ActionBase> _actionsForAddControlActionStripLater = new();

        //-----------------------------------------------------------
        // CONSTRUCTOR
        //-----------------------------------------------------------
        public ActionStateView()
        {
            InitializeComponent();
            // Binding the control to itself lets the XAML resolve paths such as RunModelState
            // directly.
            DataContext = this;
        }

        //-----------------------------------------------------------
        // PROPERTIES
        //-----------------------------------------------------------
        public RunStateModel RunModelState { get; private set; }

        //-----------------------------------------------------------
        // EVENT HANDLERS
        //-----------------------------------------------------------
        private void OnAddControlLoaded(object sender, RoutedEventArgs e)
        {
            // Pending entries are cleared after replay, so a later Loaded event does not apply
            // them again.
            foreach (var pair in _actionsForAddControlConnectorLater)
            {
                // Replay goes through UpdateActionResult and relies on it taking the loaded branch
                // now, so the result reaches the strip instead of being queued again.
                UpdateActionResult(pair.Key, pair.Value);
            }
            _actionsForAddControlConnectorLater.Clear();
            foreach (var actionBase in _actionsForAddControlActionStripLater)
            {
                // Strip refreshes are replayed after all connector results have been applied.
                QueueActionRefresh(actionBase);
            }
            _actionsForAddControlActionStripLater.Clear();
        }

        //-----------------------------------------------------------
        // PUBLIC METHODS
        //-----------------------------------------------------------
        public void LoadModule(Module module)
        {
            // Replaces the model only; pending entries queued for the previous model stay queued
            // and are replayed against this one.
            RunModelState = new RunStateModel(module);
        }

        public void LoadAction(ActionBase action)
        {
            RunModelState = new RunStateModel(action);
        }

        public void UpdateActionResult(ActionBase action, ActionResult stateResult)
        {
            var currentAction = action;
            if (IsLoaded)
            {
                // SingleOrDefault yields null when no table state matches, and it throws if two
                // table states share the same table.
                var tableState = RunModelState.TableStates.SingleOrDefault(s => s.Table == currentAction.Table);
                var addControl = WpfUtil.FindItemControl<AddControlActionStrip>(ItemsHost, tableState, COMMON.itemsPresenter, false);
                // When no strip is found, the update is dropped, not queued, because the control
                // is already loaded and no later replay will happen.
                if (addControl == null)
                {
                    return;
                }
                addControl.UpdateAddControlConnectorToSourceOrTargetStateResult(currentAction, stateResult);
            }
            else
            {
                // A repeated update for the same action overwrites the earlier one, so only the
                // latest result is replayed.
                if (_actionsForAddControlConnectorLater.ContainsKey(currentAction))
                {
                    _actionsForAddControlConnectorLater[currentAction] = stateResult;
                }
                else
                {
                    _actionsForAddControlConnectorLater.Add(currentAction, stateResult);
                }
            }
        }

        public void QueueActionRefresh(ActionBase action)
        {
            var currentAction = action;
            if (IsLoaded)
            {
                // Same lookup as in UpdateActionResult: one table state per table, found by the
                // action's Table.
                var tableState = RunModelState.TableStates.SingleOrDefault(s => s.Table == currentAction.Table);
                var addControl = WpfUtil.FindItemControl<AddControlActionStrip>(ItemsHost, tableState, COMMON.itemsPresenter, false);
                if (addControl == null)
                {
                    return;
                }
                addControl.AddStateResultNotPossible(currentAction);
            }
            else
            {
                // An action queued twice is refreshed only once on load.
                if (!_actionsForAddControlActionStripLater.Contains(currentAction))
                {
                    _actionsForAddControlActionStripLater.Add(currentAction);
                }
            }
        }
    }
}
