/*
 * Shows one editor row per search condition on an auto-sizing canvas inside a scroll viewer, and
 * tracks which condition is selected. The public operations change the Conditions collection and
 * then call Update. Update first writes every editor's values back to its condition, then rebuilds
 * the canvas children from the collection. Editors are cached in a dictionary keyed by condition,
 * so an existing row is reused across rebuilds, and SetConditions and Clear replace that cache.
 * Selection works both ways: setting SelectedCondition highlights its row, while a row's own
 * selection notification goes through Select, which writes the backing field directly.
 */
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Views;

namespace Morph.Workflow.FindActions
{
    internal class ActionSearchConditionBuilder:UserControl
    {
        private readonly ScrollHost _scrollViewer;
        private readonly AutoSizeCanvas _canvas;
        /// <summary>
        /// Layout values in device-independent units: rows start at X, are ControlHeight tall and
        /// are separated by StepY, and a negated row is shifted right by NegatedOffset to make room
        /// for its NOT label.
        /// </summary>
        private const double X = 15.0;
        private const double StepY = 15.0;
        private const double TextBlockHeight = 15.0;
        private const double NegatedOffset = 40;
        private const double ControlHeight = 36.0;

        public ActionSearchConditionCollection Conditions { get; private set; } = new ActionSearchConditionCollection();
        /// <summary>
        /// Editor rows keyed by condition, so lookups depend on the condition type's equality.
        /// Entries are added in AddConditionControl and dropped in Remove, or when the whole
        /// dictionary is replaced.
        /// </summary>
        private Dictionary<ActionSearchConditionBase, SearchConditionRowBase> _controls = new ();

        public ActionSearchConditionBuilder()
        {
            _canvas = new AutoSizeCanvas
            {
                AllowDrop = true,
                Focusable = false,
                FocusVisualStyle = null
            };

            // FindResource throws if the key cannot be resolved, so the brush must be reachable
            // when the control is constructed.
            var backgroundBrush = (Brush)FindResource("DialogBackgroundBrush");
            _scrollViewer = ControlFactory.CreateContentScroller(_canvas, false, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, backgroundBrush);

            var scrollBorder = ControlFactory.CreateBorder(_scrollViewer, "DialogBackgroundBrush", "ControlBorderBrush", new Thickness(1), null, null, null);

            Content = scrollBorder;
        }


        public void SetConditions(ActionSearchConditionCollection conditions)
        {
            // Conditions now refers to the result of Clone rather than to the passed collection.
            Conditions = conditions.Clone();
            SelectedCondition = null;
            // With an empty cache, Update creates a new editor for every condition.
            _controls = new Dictionary<ActionSearchConditionBase, SearchConditionRowBase>();
            Update();
        }

        public void Clear()
        {
            Conditions = new ActionSearchConditionCollection();
            SelectedCondition = null;
            _controls = new Dictionary<ActionSearchConditionBase, SearchConditionRowBase>();
            Update();
            // Unlike SetConditions, clearing counts as a model edit and raises ModelChanged.
            OnModelChanged(EventArgs.Empty);
        }

        private void Update()
        {
            // Values are saved before the children are removed so that typed-in edits survive the
            // rebuild; each editor reloads them through LoadFromCondition when it is re-added.
            PersistCurrentValues();

            _canvas.Children.Clear();

            _canvas.InvalidateVisual();

            // y is the top of the next row, and each row advances it by ControlHeight + StepY, so
            // the first three rows sit at 15, 66 and 117.
            var y = StepY;
            if (!CollectionUtil.IsListNullOrEmpty(Conditions))
            {
                foreach (var condition in Conditions)
                    AddConditionControl(condition, ref y);
            }

            _scrollViewer.InvalidateScrollInfo();
        }

        private SearchConditionRowBase AddConditionControl(ActionSearchConditionBase condition, ref double y)
        {
            SearchConditionRowBase conditionControl;
            // A cached editor is reused, keeping its handlers and state, and is only repositioned.
            if (_controls.ContainsKey(condition))
                conditionControl = _controls[condition];
            else
            {
                conditionControl = ActionSearchConditions.CreateEditor(condition);
                conditionControl.ContextMenu = ConditionContextMenu;
                // The row's selection notification is routed to ctl_Selected, which calls Select.
                conditionControl.AddSelectedChanged(ctl_Selected);
                _controls.Add(condition, conditionControl);
            }

            if (condition.IsNegated)
            {
                var negatedBlock = new TextBlock
                {
                    Text = "NOT",
                    Height = TextBlockHeight
                };
                _canvas.Children.Add(negatedBlock);
                Canvas.SetLeft(negatedBlock, X);
                // Centres the label vertically in the row: (36 - 15) / 2 = 10.5, so the NOT label
                // of a row at y = 15 sits at 25.5.
                var tempY = ControlHeight - negatedBlock.Height;
                tempY = tempY / 2;
                Canvas.SetTop(negatedBlock, y + tempY);
            }

            _canvas.Children.Add(conditionControl);
            // A negated row starts at 15 + 40 = 55, to the right of its label.
            Canvas.SetLeft(conditionControl, condition.IsNegated ? X + NegatedOffset : X);
            Canvas.SetTop(conditionControl, y);
            y = y + (ControlHeight + StepY);

            // Refreshes the editor from the condition, including values just saved by
            // PersistCurrentValues.
            conditionControl.LoadFromCondition();

            return conditionControl;
        }

        private void PersistCurrentValues()
        {
            foreach (var control in _controls.Values)
                control.SaveToCondition();
        }

        private SearchConditionRowBase FindConditionControl(ActionSearchConditionBase? condition)
        {
            if (condition == null) return null;
            // Returns null when no editor has been created for the condition yet.
            return !_controls.ContainsKey(condition) ? null : _controls[condition];
        }

        public ActionSearchConditionBase? SelectedCondition
        {
            get => _selectedCondition;
            set
            {
                _selectedCondition = value;
                if (_selectedCondition != null)
                {
                    var focusControl = FindConditionControl(_selectedCondition);
                    // Select dereferences its argument, so the condition must already have a
                    // cached editor; AddCondition calls Update first for that reason.
                    Select(focusControl);
                }
                else
                    UnselectAll();
            }
        }
        ActionSearchConditionBase? _selectedCondition = null;

        private void Select(SearchConditionRowBase ctl)
        {
            ctl.IsSelected = true;
            ctl.BringIntoView();
            // The field is set directly, so the setter does not call back into Select.
            if (SelectedCondition != ctl.GetCondition())
                _selectedCondition = ctl.GetCondition();
            // Every other cached row is deselected, whether or not it is on the canvas.
            var ctls = _controls.Values.Except(new[] { ctl });
            foreach (var ctl2 in ctls)
                ctl2.IsSelected = false;

            // Raised on each call, even when the same row is selected again.
            OnSelectionChanged(EventArgs.Empty);
        }

        private void UnselectAll()
        {
            foreach (var ctl in _controls.Values)
                ctl.IsSelected = false;

            OnSelectionChanged(EventArgs.Empty);
        }

        private void ctl_Selected(object? sender, EventArgs e)
        {
            // The sender must be the editor row that raised the notification.
            Select((SearchConditionRowBase)sender!);
        }

        public void AddCondition(ActionSearchConditionBase condition)
        {
            Conditions.Add(condition);
            Update();
            // Set after Update so that the new condition's editor exists and can be selected and
            // scrolled into view.
            SelectedCondition = condition;
            OnModelChanged(EventArgs.Empty);
            OnSelectionChanged(EventArgs.Empty);
        }

        public bool CanRemoveAll => !CollectionUtil.IsListNullOrEmpty(Conditions);
        public void RemoveAll()
        {
            Clear();
        }

        public bool CanRemove => SelectedCondition != null;
        public void Remove()
        {
            if (CanRemove)
            {
                Conditions.Remove(SelectedCondition!);
                // The editor leaves the cache before the selection is cleared, so neither
                // UnselectAll nor Update's save step touches it.
                if (_controls.ContainsKey(SelectedCondition!))
                    _controls.Remove(SelectedCondition!);
                SelectedCondition = null;
                Update();
                OnModelChanged(EventArgs.Empty);
            }
        }

        public bool CanNegate => SelectedCondition != null;

        public void Negate()
        {
            if (CanNegate)
            {
                // Toggles the flag; Update then re-places the cached editor with or without the
                // NOT label and offset.
                SelectedCondition!.IsNegated = !SelectedCondition.IsNegated;
                Update();
                OnModelChanged(EventArgs.Empty);
            }
        }

        public bool Apply()
        {
            // Values are written to the conditions only when every editor validates; otherwise the
            // conditions keep their previous values.
            if (Validate())
            {
                PersistCurrentValues();
                return true;
            }
            return false;
        }

        public bool Validate()
        {
            // Stops at the first editor that fails.
            foreach(var control in _controls.Values)
            {
                if (!control.Validate())
                    return false;
            }
            return true;
        }

        public bool HasConditionOfType(Type t)
        {
            // Compares exact runtime types, so subclasses of t do not count.
            return Conditions.Any(b => b.GetType() == t);
        }

        /// <summary>
        /// Assigned to each editor row when it is first created; changing it later does not reach
        /// rows already in the cache.
        /// </summary>
        public ContextMenu? ConditionContextMenu { get; set; }

        /// <summary>
        /// Hides the inherited property and forwards to the scroll viewer instead of this control.
        /// </summary>
        public new ContextMenu ContextMenu
        {
            get => _scrollViewer.ContextMenu;
            set => _scrollViewer.ContextMenu = value;
        }

        public new event EventHandler? SelectionChanged;
        public new event EventHandler? ModelChanged;

        /// <summary>
        /// Every selection change in this control is reported through this method.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnModelChanged(EventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }
    }
}
