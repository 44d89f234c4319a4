/*
 * Edits one ExecutionCondition through four radio buttons, an expression box and a two-item
 * "execute if empty" selector. SetCondition stores the condition and copies its values into the
 * controls. CollectChanges logs every difference between the controls and the condition without
 * writing anything, and ApplyToCondition then writes the control values back. SetCondition must
 * run before either of them, since both read the stored condition. A change of radio selection
 * moves the expression grid under the checked conditional radio, or hides it, and asks the
 * optional action container to resize.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class ExecutionConditionEditor : UserControl
    {
        /// <summary>
        /// The condition being edited, held by reference. It stays null until SetCondition, and
        /// every read of the condition goes through GetCondition.
        /// </summary>
        private ExecutionCondition condition;
        /// <summary>
        /// Optional. It is only used to request a Resize after the layout changes, and the
        /// null-conditional call makes an unset container harmless.
        /// </summary>
        private ActionContainer actionContainer;

        public string NoConditionLabel
        {
            get
            {
                return NoConditionRadio.Content.ToString();
            }
            set
            {
                NoConditionRadio.Content = value;
            }
        }

        public string AlwaysLabel
        {
            get
            {
                return AlwaysRadio.Content.ToString();
            }
            set
            {
                AlwaysRadio.Content = value;
            }
        }

        public string ConditionalLabel
        {
            get
            {
                return ConditionalRadio.Content.ToString();
            }
            set
            {
                ConditionalRadio.Content = value;
            }
        }

        public string ElseLabel
        {
            get
            {
                return ElseRadio.Content.ToString();
            }
            set
            {
                ElseRadio.Content = value;
            }
        }

        /// <summary>
        /// GetExecuteIfTableIsEmpty maps index 0 to true and index 1 to false, so the item order in
        /// this text must match that mapping.
        /// </summary>
        public string ExecuteIfEmptyText
        {
            get
            {
                return ExecuteIfEmptySelector.ItemsText;
            }
            set
            {
                ExecuteIfEmptySelector.ItemsText = value;
            }
        }

        public ExecutionConditionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UpdateConditionVisibility runs last so that the grid placement reflects the condition
        /// type that was just loaded.
        /// </summary>
        private void LoadFromCondition()
        {
            SetConditionType(GetCondition().ConditionType);
            SetConditionExpression(GetCondition().Condition);
            SetExecuteIfTableIsEmpty(GetCondition().ExecuteIfTableIsEmpty);
            UpdateConditionVisibility();
        }

        /// <summary>
        /// Each property is compared on its own, with string values compared by value. For every
        /// change the old value and the control value are logged against the condition. The
        /// expression and the empty flag are compared whatever the type is, so they can be logged
        /// even when ApplyToCondition would not write them.
        /// </summary>
        public void CollectChanges(PropertyChangeList log)
        {
            if (GetConditionType() != GetCondition().ConditionType)
            {
                log.AddItem(GetCondition(), "ConditionType", GetCondition().ConditionType, GetConditionType());
            }
            if (GetConditionExpression() != GetCondition().Condition)
            {
                log.AddItem(GetCondition(), "Condition", GetCondition().Condition, GetConditionExpression());
            }
            if (GetExecuteIfTableIsEmpty() != GetCondition().ExecuteIfTableIsEmpty)
            {
                log.AddItem(GetCondition(), "ExecuteIfTableIsEmpty", GetCondition().ExecuteIfTableIsEmpty, GetExecuteIfTableIsEmpty());
            }
        }

        /// <summary>
        /// The type is always written. The expression and the empty flag are written only for the
        /// two expression types. For example, with Ignore checked the stored Condition keeps its
        /// old text.
        /// </summary>
        public void ApplyToCondition()
        {
            GetCondition().ConditionType = GetConditionType();
            if (GetConditionType().IsOneOf(ExecutionConditionType.IfExpressionEquals, ExecutionConditionType.IfExpressionNotEquals))
            {
                GetCondition().Condition = GetConditionExpression();
                GetCondition().ExecuteIfTableIsEmpty = GetExecuteIfTableIsEmpty();
            }
        }

        public void SetCompletionItems(IEnumerable<string> tables)
        {
            ExpressionBox.SetVariableNames(tables);
        }

        public string GetExpressionText()
        {
            return ExpressionBox.GetDisplayUnit();
        }

        public void SetExpressionText(string filter)
        {
            ExpressionBox.SetDisplayUnit(filter);
        }

        /// <summary>
        /// Worked example: if ConditionalRadio sits in row 2, IfExpressionEquals gives dirtyRow 3.
        /// If ConditionGrid is currently in row 4, it is moved to row 3 and shown. For Ignore and
        /// IfSuccessful, dirtyRow stays -1 and the grid is hidden where it is.
        /// </summary>
        private void UpdateConditionVisibility()
        {
            int dirtyRow = -1;
            int gridRow = Grid.GetRow(ConditionGrid);
            if (GetConditionType() == ExecutionConditionType.IfExpressionEquals)
            {
                dirtyRow = Grid.GetRow(ConditionalRadio) + 1;
            }
            else if (GetConditionType() == ExecutionConditionType.IfExpressionNotEquals)
            {
                dirtyRow = Grid.GetRow(ElseRadio) + 1;
            }

            // move the boolean combo box instead of just hide for pretty pixel perfection
            if (dirtyRow > -1 && dirtyRow != gridRow)
            {
                // A WPF element can only have one parent panel, so it has to be removed before it
                // is added again with the new row.
                RootGrid.Children.Remove(ConditionGrid);
                WpfUtil.AddToGrid(ConditionGrid, RootGrid, 0, dirtyRow, 2, 1);
            }
            WpfUtil.SetVisibility(dirtyRow > -1, ConditionGrid);
            GetActionContainer()?.Resize();
        }

        public ExecutionCondition GetCondition()
        {
            return condition;
        }

        public void SetCondition(ExecutionCondition value)
        {
            this.condition = value;
            LoadFromCondition();
        }

        public ActionContainer GetActionContainer()
        {
            return actionContainer;
        }

        public void SetActionContainer(ActionContainer value)
        {
            actionContainer = value;
        }

        /// <summary>
        /// The radios are checked in a fixed order. When none of the first three is checked, the
        /// result falls through to IfExpressionNotEquals.
        /// </summary>
        private ExecutionConditionType GetConditionType()
        {
            if (NoConditionRadio.IsChecked.Value)
            {
                return ExecutionConditionType.Ignore;
            }
            if (AlwaysRadio.IsChecked.Value)
            {
                return ExecutionConditionType.IfSuccessful;
            }
            if (ConditionalRadio.IsChecked.Value)
            {
                return ExecutionConditionType.IfExpressionEquals;
            }
            return ExecutionConditionType.IfExpressionNotEquals;
        }

        /// <summary>
        /// A type outside these four cases matches no case and leaves the radio selection
        /// unchanged.
        /// </summary>
        private void SetConditionType(ExecutionConditionType mode)
        {
            switch (mode)
            {
                case ExecutionConditionType.Ignore:
                    NoConditionRadio.IsChecked = true;
                    break;
                case ExecutionConditionType.IfSuccessful:
                    AlwaysRadio.IsChecked = true;
                    break;
                case ExecutionConditionType.IfExpressionEquals:
                    ConditionalRadio.IsChecked = true;
                    break;
                case ExecutionConditionType.IfExpressionNotEquals:
                    ElseRadio.IsChecked = true;
                    break;
            }
        }

        private string GetConditionExpression()
        {
            return ExpressionBox.Expression;
        }

        private void SetConditionExpression(string expression)
        {
            ExpressionBox.Expression = expression;
        }

        public bool GetExecuteIfTableIsEmpty()
        {
            // Any index other than 0, including -1 when nothing is selected, reads as false.
            return ExecuteIfEmptySelector.SelectedIndex == 0;
        }

        public void SetExecuteIfTableIsEmpty(bool value)
        {
            ExecuteIfEmptySelector.SelectedIndex = (value ? 0 : 1);
        }

        /// <summary>
        /// Recomputes the grid placement and visibility so the expression grid follows the newly
        /// checked radio.
        /// </summary>
        private void OnConditionTypeChecked(object sender, RoutedEventArgs e)
        {
            UpdateConditionVisibility();
        }
    }
}
