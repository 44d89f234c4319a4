/*
 * Shows per-action run states for a module or a single action, routing each update to the
 * ActionListView that holds the action's parent. Updates that arrive before the control is loaded
 * are queued in two collections, replayed by the Loaded handler and then cleared. SetModule or
 * SetAction must run before updates arrive while loaded, because the lookups read RunModelState.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AnalysisPanel
{
    internal sealed partial class ActionStateView : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Pending display state per action; a later update before loading replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<ActionBase, ItemDisplayMode> m_ActionStates = new Dictionary<ActionBase, ItemDisplayMode>();
        /// <summary>
        /// Actions waiting to be activated once loaded; being a set, a repeated request is stored
        /// once.
        /// </summary>
        private HashSet<ActionBase> m_ActionsToSetAsRunning = new HashSet<ActionBase>();

        #endregion Private Fields

        #region Public Properties

        public ModelRunModelState RunModelState { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ActionStateView()
        {
            InitializeComponent();
            DataContext = this;
        }
        #endregion Public Constructors
        #region Public Methods
        /// <summary>
        /// Queued states are replayed before queued activations; IsLoaded is already true here, so
        /// the replayed calls take the direct path instead of queuing again.
        /// </summary>
        private void ActionStateView_OnLoaded(Object sender, RoutedEventArgs e)
        {
            foreach (var pair in m_ActionStates)
            {
                UpdateActionState(pair.Key, pair.Value);
            }
            m_ActionStates.Clear();
            foreach (ActionBase action in m_ActionsToSetAsRunning)
            {
                RefreshAction(action);
            }
            m_ActionsToSetAsRunning.Clear();
        }
        public void SetModule(Module mod)
        {
            RunModelState = new ModelRunModelState(mod);
        }
        public void SetAction(ActionBase act)
        {
            RunModelState = new ModelRunModelState(act);
        }
        public void UpdateActionState(ActionBase action, ItemDisplayMode state)
        {
            ActionBase capturedAction = action;
            if (IsLoaded)
            {
                // SingleOrDefault throws if two object states share this parent, and gives null
                // when none matches.
                ModelObjectState parentState = RunModelState.ObjectStates.SingleOrDefault(v => v.ModelObject == capturedAction.Parent);
                ActionListView objectControl = WpfUtil.FindItemControl<ActionListView>(StateItemsControl, parentState, "ModelObjects", false);
                // When no matching list control is found, the update is dropped rather than
                // queued.
                if (objectControl != null)
                {
                    objectControl.SetItemState(capturedAction, state);
                }
            }
            else
            {
                if (m_ActionStates.ContainsKey(capturedAction))
                    m_ActionStates[capturedAction] = state;
                else
                    m_ActionStates.Add(capturedAction, state);
            }
        }

        public void RefreshAction(ActionBase action)
        {
            // Same parent lookup as UpdateActionState, but it activates the item instead of
            // setting a state.
            void ActionSetLambda()
            {
                ModelObjectState parentState = RunModelState.ObjectStates.SingleOrDefault(v => v.ModelObject == action.Parent);
                ActionListView objectControl = WpfUtil.FindItemControl<ActionListView>(
                    StateItemsControl, parentState, "ModelObjects", false);
                objectControl?.ActivateItem(action);
            }
            if (IsLoaded)
            {
                ActionSetLambda();
            }
            else
            {
                if (!m_ActionsToSetAsRunning.Contains(action))
                    m_ActionsToSetAsRunning.Add(action);
            }
        }
        #endregion Public Methods
    }
}
