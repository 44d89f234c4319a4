/*
 * Shows per-table action states for a module or a single action, built into RunModelState. Outcome
 * and highlight updates go to the TableActionsView of the action's table when the panel is loaded.
 * Before that they are buffered, then replayed and discarded in OnLoaded.
 */
using System.Windows.Controls;
using System.Windows;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Views
{
    internal sealed partial class TableStatePanel : UserControl
    {
        /// <summary>
        /// Keeps only the latest status per action; a later update before load overwrites an
        /// earlier one.
        /// </summary>
        private readonly Dictionary<ActionBase, ActionStatus> _pendingOutcomes = new();
        /// <summary>
        /// A set, so an action queued several times before load is highlighted once.
        /// </summary>
        private readonly HashSet<ActionBase> _pendingActions = new();

        
        public TableStatePanel()
        {
            InitializeComponent();
            // Bindings resolve against the panel itself, which exposes RunModelState.
            DataContext= this;
        }

        public TableStateBuilder RunModelState { get; private set; }


        #region Event Handlers

        /// <summary>
        /// Replays buffered outcomes first, then highlights; the buffers are cleared afterwards, so a
        /// later load does not replay them over newer state.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (
                var kvp in _pendingOutcomes)
            {
                UpdateActionOutcome(kvp.Key, kvp.Value);
            }
            _pendingOutcomes.Clear();

            foreach (var action in _pendingActions)
            {
                QueueAction(action);
            }
            _pendingActions.Clear();
        }


        #endregion

        #region Functions

        public void ShowModule(Module module)
        {
            // Replacing the builder does not clear buffered outcomes or highlights, so those still
            // replay against the new state on load.
            RunModelState = new TableStateBuilder(module);
        }

        public void ShowAction(ActionBase action)
        {
            RunModelState = new TableStateBuilder(action);
        }

        public void UpdateActionOutcome(ActionBase action, ActionStatus status)
        {
            if (IsLoaded)
            {
                // ShowModule or ShowAction must have run before a loaded panel receives updates.
                // SingleOrDefault gives null when no table state matches and throws when more than
                // one does.
                var table = RunModelState.TableStates.SingleOrDefault(t => t.Table == action.Table);
                var view = WpfUtil.FindItemControl<TableActionsView>(TableList, table, ResourceStrings.ResolveString(548418868), false);
                // When no view is found, the outcome is dropped rather than buffered.
                view?.ApplyActionState(action, status);
            }
            else
            {
                if (_pendingOutcomes.ContainsKey(action))
                {
                    _pendingOutcomes[action]= status;
                }
                else
                {
                    _pendingOutcomes.Add(action,status);
                }
            }
        }
        public void QueueAction(ActionBase action)
        {
            if (IsLoaded)
            {
                var table = RunModelState.TableStates.SingleOrDefault(t => t.Table == action.Table);
                var view = WpfUtil.FindItemControl<TableActionsView>(TableList, table, ResourceStrings.ResolveString(548418868), false);
                // As with outcomes, a highlight with no matching view is silently skipped.
                view?.HighlightAction(action);
            }
            else
            {
                if (!_pendingActions.Contains(action))
                {
                    _pendingActions.Add(action);
                }
            }
        }
        #endregion
    }

}
