/*
 * Lets the user edit a CalculatedParameter: the expression box holds the value and the format
 * selector holds the number format. ReadFromParameter copies the bound parameter into the
 * controls, and WriteToParameter copies them back. IsDifferentFrom compares the controls with
 * another parameter without writing anything. Each text edit re-parses the expression, shows or
 * hides the parse error, resizes the control and then raises Changed.
 */
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class CalculatedParameterEditor : ParameterEditorBase
    {
        /// <summary>
        /// Fetched again from the base on every access. The as cast gives null when the bound
        /// parameter is not a CalculatedParameter, so reading and writing both need a
        /// CalculatedParameter to be bound.
        /// </summary>
        private CalculatedParameter _CalculatedParameter { get { return GetParameter() as CalculatedParameter; } }

        public CalculatedParameterEditor(bool readOnly = false)
        {
            this.InitializeComponent();

            // The lookup runs against whatever collection is current when a name is resolved. The
            // null-conditional makes it return null while no collection is set.
            expressionBox.SetParameterResolver((name) => { return GetParameters()?.FindByName(name); });

            formatSelector.ItemsSource = FormatOptionSource.Values;

            // In read-only mode the title, hint and format selector are hidden.
            WpfUtil.SetVisibility(!readOnly, titleBlock, hintBlock, formatSelector);
        }

        public override void ReadFromParameter()
        {
            this.Value = ((ParameterBase)this._CalculatedParameter).Value;
            this.SetNumberFormat(this._CalculatedParameter.NumberFormat);
        }

        public override void WriteToParameter()
        {
            ((ParameterBase)this._CalculatedParameter).Value = this.Value;
            this._CalculatedParameter.NumberFormat = this.GetNumberFormat();
        }

        public override bool IsDifferentFrom(ParameterBase other)
        {
            if (base.IsDifferentFrom(other))
            {
                return true;
            }
            CalculatedParameter calculatedParameter = other as CalculatedParameter;
            // When other is not a CalculatedParameter, only the base check can report a
            // difference. The number format is compared only when both are calculated parameters.
            if (calculatedParameter != null && calculatedParameter.NumberFormat != this.GetNumberFormat())
            {
                return true;
            }
            return false;
        }

        public override string Value
        {
            get
            {
                return expressionBox.Expression;
            }
            set
            {
                expressionBox.Expression = value;
            }
        }

        public ColumnFormat GetNumberFormat()
        {
            // The format is the selector's index cast directly to ColumnFormat, so the order of
            // FormatOptionSource.Values must follow the ColumnFormat numbering. For example, index
            // 2 becomes (ColumnFormat)2, and -1 (nothing selected) becomes (ColumnFormat)-1.
            return (ColumnFormat)formatSelector.SelectedIndex;
        }

        public void SetNumberFormat(ColumnFormat value)
        {
            formatSelector.SelectedIndex = (int)value;
        }

        public override ParameterCollection GetParameters()
        {
            return base.GetParameters();
        }

        public override void SetParameters(ParameterCollection value)
        {
            base.SetParameters(value);
            // The expression box gets the collection's names. A null collection passes null on to
            // it.
            if (value != null)
            {
                expressionBox.SetParameterNames(value.Names);
            }
            else
            {
                expressionBox.SetParameterNames(null);
            }
        }

        public override string GetFormulaText()
        {
            return expressionBox.GetFormulaText();
        }

        public override void SetFormulaText(string value)
        {
            expressionBox.SetFormulaText(value);
        }

        private void _Expression_TextChanged(object sender, EventArgs e)
        {
            RefreshError();
            OnChanged(e);
        }

        private void RefreshError()
        {
            // The F# option returned by getParseError is null when there is no error, so ?.Value
            // yields null in that case too.
            var parseErrInfo = Morph.Engine.Expressions.Formula.getParseError(expressionBox.Expression)?.Value;

            WpfUtil.SetVisibility(parseErrInfo != null, errorBlock);

            if (parseErrInfo != null)
            {
                errorBlock.Text = parseErrInfo.Error;
            }

            // An unbounded measure lets the grid lay out again after the error block is shown or
            // collapsed. The control's Height is then set to the grid's Height.
            editorGrid.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

            this.Height = editorGrid.Height;
        }
    }
}
