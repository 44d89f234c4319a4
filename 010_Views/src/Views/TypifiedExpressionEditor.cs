using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Editor of an expression whose type can be switched with a picker
    /// </summary>
    internal sealed class TypifiedExpressionEditor : UserControl
    {
        private ComboPicker typePicker;

        private ExpressionTextBox expressionBox;

        private TypifiedExpression expression;

        /// <summary>
        /// Initializes a new instance of the TypifiedExpressionEditor class.
        /// </summary>
        public TypifiedExpressionEditor()
        {
            var grid = new Grid();
            WpfUtil.AddGridColumns(grid, new[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });

            typePicker = new ComboPicker
            {
                Width = 24d,
                Height = 24d,
                Margin = new Thickness(0d),
                ToolTip = ResourceStrings.Lookup(1419689575),
                SelectedValue = ResourceStrings.Lookup(1419689596)
            };
            typePicker.DropDownClosed += (sender, e) =>
            {
                // Index 0 enables the expression picker; any other selection turns it off, and
                // UpdateExpression maps that state onto Expression or Parameter.
                expressionBox.SetPickerEnabled(typePicker.SelectedIndex == 0);
                // Called for its side effect of writing the current text and type into the bound
                // expression before TypeChanged is raised.
                GetTypifiedExpression();
                OnTypeChanged(EventArgs.Empty);
            };
            WpfUtil.AddToGrid(typePicker, grid, 1, 0, 1, 1);

            expressionBox = new ExpressionTextBox { Height = 24d };
            expressionBox.ExpressionChanged += (sender, e) =>
            {
                // The bound object is updated before ExpressionChanged fires, so listeners read
                // the new value.
                UpdateExpression();
                OnExpressionChanged(e);
            };
            WpfUtil.AddToGrid(expressionBox, grid, 0, 0, 1, 1);

            Content = grid;
        }

        /// <summary>
        /// The dependency property holding the edited expression
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register(
            ResourceStrings.Lookup(1419689517),
            typeof(TypifiedExpression),
            typeof(TypifiedExpressionEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnExpressionPropertyChanged));

        /// <summary>
        /// Raised when the expression text has been changed
        /// </summary>
        public event EventHandler ExpressionChanged;

        /// <summary>
        /// Raised when the expression type has been changed
        /// </summary>
        public event EventHandler TypeChanged;

        private void UpdateExpression()
        {
            // With no expression loaded, edits in the controls are not kept anywhere.
            if (expression != null)
            {
                // Text is stored trimmed, so Value can differ from what the box shows by
                // surrounding whitespace.
                expression.Value = expressionBox.Expression.Trim();
                // The stored type follows the picker-enabled state of the box, not the picker
                // selection directly.
                expression.Type = expressionBox.IsPickerEnabled() ? TypifiedExpressionType.Expression : TypifiedExpressionType.Parameter;
            }
        }

        /// <summary>
        /// Validates that the expression is not empty
        /// </summary>
        public bool IsValidExpression(string fieldName)
        {
            return expressionBox.ValidateNotEmpty(fieldName, false);
        }

        /// <summary>
        /// Moves the focus to the expression box
        /// </summary>
        public void FocusExpression()
        {
            expressionBox.Focus();
        }

        /// <summary>
        /// Gets or sets the context of the expression box
        /// </summary>
        public EditorRegistry ExpressionSyntax
        {
            get { return expressionBox.Context; }
            set { expressionBox.Context = value; }
        }

        /// <summary>
        /// Gets or sets the maximum length of the expression
        /// </summary>
        public int MaxLength
        {
            get { return expressionBox.MaxLength; }
            set { expressionBox.MaxLength = value; }
        }

        /// <summary>
        /// Runs on every new value of ExpressionProperty, including null, so binding a new object
        /// reloads all the controls.
        /// </summary>
        private static void OnExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedExpressionEditor)d).LoadExpression((TypifiedExpression)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the edited expression
        /// </summary>
        public TypifiedExpression TypifiedExpression
        {
            get { return (TypifiedExpression)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }

        /// <summary>
        /// Applies the controls onto the expression and returns it
        /// </summary>
        public TypifiedExpression GetTypifiedExpression()
        {
            UpdateExpression();
            return expression;
        }

        /// <summary>
        /// Shows the given expression on the controls
        /// </summary>
        public void LoadExpression(TypifiedExpression value)
        {
            expression = value;
            if (expression != null)
            {
                // The picker state is set before the text and index so that a later
                // UpdateExpression reads a type that matches the loaded expression.
                expressionBox.SetPickerEnabled(expression.Type == TypifiedExpressionType.Expression);
                expressionBox.Expression = expression.Value;
                // The enum value is used as the picker index, which assumes the picker items are
                // listed in enum order.
                typePicker.SelectedIndex = (int)expression.Type;
                return;
            }

            // With a null expression the controls fall back to an empty expression with index 0
            // selected.
            expressionBox.SetPickerEnabled(true);
            expressionBox.Expression = string.Empty;
            typePicker.SelectedIndex = 0;
        }

        /// <summary>
        /// Gets the suggestions of the expression box
        /// </summary>
        public IEnumerable<string> GetSuggestions()
        {
            return expressionBox.GetFieldNames();
        }

        /// <summary>
        /// Sets the suggestions of the expression box
        /// </summary>
        public void SetSuggestions(IEnumerable<string> suggestions)
        {
            expressionBox.SetFieldNames(suggestions);
        }

        /// <summary>
        /// Gets or sets the value of the expression
        /// </summary>
        public string Value
        {
            get
            {
                if (expression == null)
                {
                    return null;
                }
                return expression.Value;
            }
            set
            {
                // When no expression is bound, setting Value is silently ignored and the box is
                // left as it is.
                if (expression != null)
                {
                    expression.Value = value;
                    expressionBox.Expression = expression.Value;
                }
            }
        }

        private void OnExpressionChanged(EventArgs e)
        {
            ExpressionChanged?.Invoke(this, e);
        }

        private void OnTypeChanged(EventArgs e)
        {
            TypeChanged?.Invoke(this, e);
        }
    }
}
