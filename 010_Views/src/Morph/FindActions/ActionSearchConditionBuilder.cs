/*
 * Lays out one editor per condition in Conditions as a vertical stack on a canvas inside a scroll
 * viewer, tracks which condition is selected, and raises ModelChanged and SelectionChanged for its
 * owner. Editors are cached in _controls by condition object, so Update can rebuild the canvas
 * after each add, remove or negate while the same editors are reused; SetConditions and Clear
 * discard that cache. Selection flows both ways: setting SelectedCondition marks the matching
 * editor, and an editor's Selected event routes through Select. Apply validates every editor
 * before writing any of them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Serilog;

namespace Morph.FindActions
{
    internal class ActionSearchConditionBuilder : UserControl
    {
        private readonly ActionsScrollViewer _scrollViewer;
        private readonly RenderCanvas _canvas;

        private const double X = 15;
        private const double StepY = 15;
        private const double TextBlockHeight = 15;
        /// <summary>
        /// Each row takes ControlHeight + StepY = 51 units, so the first editor's top is at 15 and
        /// the second's at 66.
        /// </summary>
        private const double ControlHeight = 36;

        /// <summary>
        /// Negated conditions push the editor right by 40 to leave room for the "not" label at X.
        /// </summary>
        private const double NegatedOffset = 40;

        ActionSearchConditionBase _selectedCondition;

        public ActionSearchConditionCollection Conditions { get; private set; } = new ActionSearchConditionCollection();
        /// <summary>
        /// Keyed by the condition object itself; entries survive Update calls and are dropped only
        /// by Remove, SetConditions and Clear.
        /// </summary>
        Dictionary<ActionSearchConditionBase, ConditionEditor> _controls = new Dictionary<ActionSearchConditionBase, ConditionEditor> ();

        public ActionSearchConditionBuilder()
        {            
            // create the layout for this control
            _canvas = new RenderCanvas
            {
                AllowDrop = true,
                Focusable = false,
                FocusVisualStyle = null,                
            };
            _scrollViewer = _canvas.WrapInScrollViewer(scrollVertically: false, margin: null, 
                                              horizontalScrollBarVisibility: ScrollBarVisibility.Auto, 
                                              verticalScrollBarVisibility: ScrollBarVisibility.Auto, 
                                              backgroundBrush: (Brush)FindResource("ControlLightBrush"));
            
            this.Content = _scrollViewer.CreateBorder("ControlLightBrush", "ControlDarkerBrush", new Thickness(1), null, null, null);
        }
        public void SetConditions(ActionSearchConditionCollection conditions)
        {
            Conditions = conditions;
            SelectedCondition = null;
            // A fresh cache keeps editors built for the previous collection from being reused.
            _controls = new Dictionary<ActionSearchConditionBase, ConditionEditor>();
            Update();
        }

        public void Clear()
        {            
            Conditions = new ActionSearchConditionCollection();
            SelectedCondition = null;
            _controls = new Dictionary<ActionSearchConditionBase, ConditionEditor>();
            Update();
            OnModelChanged(EventArgs.Empty);
        }

        private void Update()
        {
            // All children are removed each pass; cached editors are simply added back at their
            // new positions.
            _canvas.Children.Clear();            
            _canvas.InvalidateVisual();
            
            var y = StepY;
            if (!CollectionUtil.IsListNullOrEmpty(Conditions))
            {
                foreach (var c in Conditions)
                {
                    // y is passed by reference so each call places its row below the previous one.
                    AddConditionControl(c, ref y);
                }
            }            

            _scrollViewer.InvalidateScrollInfo();
        }

        ConditionEditor AddConditionControl(ActionSearchConditionBase condition, ref double y)
        {
            ConditionEditor cc;

            // Reusing the cached editor keeps its state and its single Selected subscription; only
            // a new editor gets the context menu and handler.
            if (_controls.ContainsKey(condition))
            {
                cc = _controls[condition];
            }
            else
            {
                cc = ConditionTemplateRegistry.Create(condition);
                // ConditionContextMenu is read only when an editor is created, so existing editors
                // keep the menu they were built with.
                cc.ContextMenu = ConditionContextMenu;
                cc.Selected += ctl_Selected;
                _controls.Add(condition, cc);
            }    

            if (condition.IsNegated)
            {
                var tb = new TextBlock { Text = "not", Height = TextBlockHeight };
                _canvas.Children.Add(tb);
                Canvas.SetLeft(tb, X);
                // Centers the label in the row: for the first row, 15 + (36 - 15) / 2 = 25.5.
                var top = y + ((ControlHeight - tb.Height) / 2);
                Canvas.SetTop(tb, top);                
            }
            
            _canvas.Children.Add(cc);
            Canvas.SetLeft(cc, condition.IsNegated ? X + NegatedOffset : X);
            Canvas.SetTop(cc, y);
            
            y += ControlHeight + StepY;            
            
            // Rebuilt on every layout pass, so it reflects the current condition, for example
            // after negation.
            cc.RebuildContextMenu();

            return cc;
        }

        /// <summary>
        /// Returns null for a null condition or one that has no editor yet.
        /// </summary>
        ConditionEditor FindConditionControl(ActionSearchConditionBase? condition)
        {
            if (condition == null)
                return null;

            if (!_controls.ContainsKey(condition))
                return null;

            return _controls[condition];
        }

        public ActionSearchConditionBase SelectedCondition
        {
            get
            {
                return _selectedCondition;
            }
            set
            {
                // A non-null value selects its editor and raises SelectionChanged; null deselects
                // all editors.
                _selectedCondition = value;
                if (_selectedCondition != null)
                {
                    var ctl = FindConditionControl(_selectedCondition);
                    Select(ctl);                    
                }
                else
                {
                    UnselectAll();
                }
            }
        }

        void Select(ConditionEditor ctl)
        {            
            ctl.IsSelected = true;
            ctl.BringIntoView();

            // Keeps the field in step when selection starts from an editor click rather than from
            // the property.
            if (SelectedCondition != ctl.Condition)
                _selectedCondition = ctl.Condition;

            // Every other editor is cleared, so at most one shows as selected.
            foreach (var other in _controls.Values.Except(new[] { ctl }))
            {
                other.IsSelected = false;
            }

            OnSelectionChanged(EventArgs.Empty);
        }

        void UnselectAll()
        {
            foreach (var ctl in _controls.Values)
            {                
                ctl.IsSelected = false;
            }

            OnSelectionChanged(EventArgs.Empty);
        }

        void ctl_Selected(object? sender, EventArgs e)
        {
            var ctl = (ConditionEditor)sender!;
            Select(ctl);
        }
                
        /// <summary>
        /// Adds the condition to the collection and selects it.
        /// </summary>
        public void AddCondition(ActionSearchConditionBase condition)
        {
            Conditions.Add(condition);

            Update();

            // Set after Update so the new condition already has an editor to select.
            SelectedCondition = condition;

            OnModelChanged(EventArgs.Empty);
            OnSelectionChanged(EventArgs.Empty);
        }                                  

        public bool CanRemoveAll
        {
            get {
                return !CollectionUtil.IsListNullOrEmpty(Conditions);
            }
        }

        public void RemoveAll()
        {
            Clear();
        }

        public bool CanRemove
        {
            get { return SelectedCondition != null; }
        }

        public void Remove()
        {
            if (CanRemove)
            {
                // The cached editor is removed too, so re-adding the same condition object builds
                // a new editor.
                Conditions.Remove(SelectedCondition!);
                if (_controls.ContainsKey(SelectedCondition!))
                {
                    _controls.Remove(SelectedCondition!);
                }

                // Selection is cleared before Update, since the removed condition no longer has an
                // editor to mark.
                SelectedCondition = null;

                Update();

                OnModelChanged(EventArgs.Empty);
            }
        }                

        public bool CanNegate
        {
            get { return SelectedCondition != null; }
        }        

        public void Negate()
        {
            if (CanNegate)
            {
                // Update then re-lays out the rows so the "not" label appears or disappears and
                // the editor shifts by NegatedOffset.
                SelectedCondition!.IsNegated = !SelectedCondition!.IsNegated;

                Update();

                OnModelChanged(EventArgs.Empty);
            }
        }        

        public bool Apply()
        {
            // Validation runs over all editors first, so no UpdateData call happens if any editor
            // fails.
            if (!Validate())
                return false;

            foreach (var ctl in _controls.Values)
            {
                ctl.UpdateData();
            }
            
            return true;
        }

        public bool Validate()
        {
            foreach (var ctl in _controls.Values)
            {
                // Stops at the first editor that fails; the rest are not checked.
                var res = ctl.Validate();
                if (!res)
                    return res;
            }

            return true;
        }

        public bool HasConditionOfType(Type t)
        {
            // Matches the exact runtime type only; a subclass of t does not count.
            return Conditions.Any(d => d.GetType() == t);
        }

        public ContextMenu ConditionContextMenu { get; set; }

        public event EventHandler? SelectionChanged;

        public event EventHandler? ModelChanged;

        /// <summary>
        /// Hides the UserControl's menu and attaches the menu to the scroll viewer that fills this
        /// control.
        /// </summary>
        public new ContextMenu? ContextMenu
        {
            get { return _scrollViewer.ContextMenu; }
            set { _scrollViewer.ContextMenu = value; }
        }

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
