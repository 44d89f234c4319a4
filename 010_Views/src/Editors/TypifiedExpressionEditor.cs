/*
 * Edits a TypifiedExpression using an ExpressionBox and a small mode selector placed in one grid
 * row. The TypifiedExpression dependency property binds two ways by default. Its change callback
 * hands the new object to ApplyExpression, which keeps that instance and loads its text and mode
 * into the controls. After that, each edit in the box and each mode switch writes the trimmed text
 * and the mode back into that same object and raises ExpressionChanged or ModeChanged. Most other
 * members pass straight through to the ExpressionBox.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Editor of a typified expression with a switch between its modes.
    /// </summary>
    internal sealed class TypifiedExpressionEditor : UserControl
    {
        private readonly RadioSelectionControl _modeSelector;
        private readonly ExpressionBox _expressionBox;
        private TypifiedExpression _expression;

        public TypifiedExpressionEditor()
        {
            var grid = new Grid();
            // The star column gives the expression box the remaining width; the auto column fits
            // the 24-unit mode selector on the right.
            WpfUtil.AddGridColumns(grid, new[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });

            _modeSelector = new RadioSelectionControl
            {
                Width = 24d,
                Height = 24d,
                Margin = new Thickness(0d),
                ToolTip = StringTable.bgw(1647219281),
                SelectedItemValue = StringTable.bgw(1647219326)
            };
            _modeSelector.SelectionChanged += OnModeSelectionChanged;
            WpfUtil.AddToGrid(_modeSelector, grid, 1, 0, 1, 1);

            _expressionBox = new ExpressionBox { Height = 24d };
            // The stored expression is updated before ExpressionChanged is raised, so handlers
            // already see the new text.
            _expressionBox.dje_zPQ6DH8XY_ejd += (sender, args) =>
            {
                UpdateExpression();
                OnExpressionChanged(args);
            };
            WpfUtil.AddToGrid(_expressionBox, grid, 0, 0, 1, 1);

            Content = grid;
        }

        /// <summary>
        /// Edits change the applied object in place and never call SetValue, so a bound source sees
        /// them through the shared instance.
        /// </summary>
        public static readonly DependencyProperty TypifiedExpressionProperty = DependencyProperty.Register(
            StringTable.bgw(1647219375),
            typeof(TypifiedExpression),
            typeof(TypifiedExpressionEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTypifiedExpressionPropertyChanged));

        /// <summary>
        /// Index 0 is passed to afsm as true, the same flag ApplyExpression passes for the Text
        /// type. The selector index must therefore match the (int) cast of TypifiedExpressionType.
        /// GetExpression is called only so that UpdateExpression copies the new mode into the
        /// stored object before ModeChanged fires; its return value is discarded.
        /// </summary>
        private void OnModeSelectionChanged(object sender, EventArgs e)
        {
            _expressionBox.afsm(_modeSelector.SelectedItemIndex == 0);
            GetExpression();
            OnModeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing while no expression is applied. The type follows afsl(): true gives Text
        /// and false gives Expression.
        /// </summary>
        private void UpdateExpression()
        {
            if (_expression != null)
            {
                _expression.Value = _expressionBox.Expression.Trim();
                _expression.Type = _expressionBox.afsl()
                    ? TypifiedExpressionType.Text
                    : TypifiedExpressionType.Expression;
            }
        }

        public bool CheckExpression(string expression)
        {
            return _expressionBox.afsj(expression, false);
        }

        public void FocusEditor()
        {
            _expressionBox.Focus();
        }

        public ParameterScope Parameters
        {
            get { return _expressionBox.dje_zAXDNP49MLQ4UYSZ_ejd; }
            set { _expressionBox.dje_zAXDNP49MLQ4UYSZ_ejd = value; }
        }

        public IEnumerable<string> GetSuggestions()
        {
            return _expressionBox.afrw();
        }

        public void SetSuggestions(IEnumerable<string> value)
        {
            _expressionBox.afrx(value);
        }

        public string GetCurrentToken()
        {
            return _expressionBox.afsa();
        }

        public void InsertToken(string token)
        {
            _expressionBox.afsb(token);
        }

        public bool GetUseFormulas()
        {
            return _expressionBox.dje_zTQRBJ4WNEPX84HQ_ejd;
        }

        public void SetUseFormulas(bool value)
        {
            _expressionBox.dje_zTQRBJ4WNEPX84HQ_ejd = value;
        }

        public Func<string, ParameterBase> GetParameterResolver()
        {
            return _expressionBox.afse();
        }

        public void SetParameterResolver(Func<string, ParameterBase> value)
        {
            _expressionBox.afsf(value);
        }

        public int MaxLength
        {
            get { return _expressionBox.MaxLength; }
            set { _expressionBox.MaxLength = value; }
        }

        private static void OnTypifiedExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedExpressionEditor)d).ApplyExpression((TypifiedExpression)e.NewValue);
        }

        public TypifiedExpression TypifiedExpression
        {
            get { return (TypifiedExpression)GetValue(TypifiedExpressionProperty); }
            set { SetValue(TypifiedExpressionProperty, value); }
        }

        /// <summary>
        /// Syncs from the box first and returns the same instance that was applied, or null.
        /// </summary>
        public TypifiedExpression GetExpression()
        {
            UpdateExpression();
            return _expression;
        }

        /// <summary>
        /// Keeps a reference to the given object rather than a copy. Mode and text go into the box
        /// before the selector index, so if setting the index runs OnModeSelectionChanged,
        /// UpdateExpression reads the new content. Null resets the box to empty text and index 0,
        /// and later edits are stored nowhere until another expression is applied.
        /// </summary>
        public void ApplyExpression(TypifiedExpression value)
        {
            _expression = value;
            if (_expression != null)
            {
                _expressionBox.afsm(_expression.Type == TypifiedExpressionType.Text);
                _expressionBox.Expression = _expression.Value;
                _modeSelector.SelectedItemIndex = (int)_expression.Type;
                return;
            }

            _expressionBox.afsm(true);
            _expressionBox.Expression = string.Empty;
            _modeSelector.SelectedItemIndex = 0;
        }

        public string GetCaption()
        {
            return _expressionBox.dje_z9R2VM7ET_ejd;
        }

        public void SetCaption(string value)
        {
            _expressionBox.dje_z9R2VM7ET_ejd = value;
        }

        public IEnumerable<string> GetVariables()
        {
            return _expressionBox.afry();
        }

        public void SetVariables(IEnumerable<string> value)
        {
            _expressionBox.afrz(value);
        }

        /// <summary>
        /// The getter reads the stored object without syncing from the box. The setter does nothing
        /// while no expression is applied; otherwise it updates both the object and the box.
        /// </summary>
        public string Value
        {
            get
            {
                if (_expression == null) return null;
                return _expression.Value;
            }
            set
            {
                if (_expression != null)
                {
                    _expression.Value = value;
                    _expressionBox.Expression = _expression.Value;
                }
            }
        }

        public event EventHandler ExpressionChanged;

        public event EventHandler ModeChanged;

        protected void OnExpressionChanged(EventArgs e)
        {
            ExpressionChanged?.Invoke(this, e);
        }

        protected void OnModeChanged(EventArgs e)
        {
            ModeChanged?.Invoke(this, e);
        }
    }
}
