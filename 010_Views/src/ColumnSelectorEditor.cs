/*
 * Edits a column-selector parameter with one of three controls, chosen when a parameter arrives.
 * With a metadata dataset, Single mode gets a filterable drop-down and every other mode gets a
 * multi-name selector; without a dataset it gets a plain text box. Each control's change event
 * copies the editor's Value into the parameter and then raises OnChanged. The constructor must set
 * the dataset before the Parameter setter runs, because the dataset decides which control
 * Initialize builds and which branch Value reads and writes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Views;

internal sealed class ColumnSelectorEditor : ParameterEditorBase2
{
    private ActionTextBox _textbox;
    private FilterSortHost _combobox;
    private Morph.Controls.NameSelector.NameSelector _fieldSelector;
    private MetaDataset _prevMetaDataset;

    public ColumnSelectorEditor(MetaDataset prevMetaDataset)
    {
        SetMetaDataset(prevMetaDataset);
    }

    /// <summary>
    /// True only means a dataset is present. It does not mean that Initialize has already built a
    /// control.
    /// </summary>
    private bool IsInitialized() => GetMetaDataset() != null;
    private ColumnSelectorParameter GetParameter() => Parameter as ColumnSelectorParameter;

    /// <summary>
    /// Builds a new control on every call and passes it to BuildLayout. Value uses whichever field
    /// matches the current branch, so Initialize must run before Value is read or written.
    /// </summary>
    private void Initialize(ColumnSelectorParameter parameter)
    {
        if (IsInitialized())
        {
            if (parameter.Mode == ColumnSelectorParameterMode.Single)
            {
                this._combobox = new FilterSortHost()
                {
                    Height = 24
                };

                this._combobox.SelectionChanged += (_, e) =>
                {
                    // The parameter is updated before OnChanged, so listeners already see the new
                    // value.
                    if (this.Parameter != null)
                        this.Parameter.Value = this.Value;
                    OnChanged(e);
                };
                
                this.BuildLayout(true, this._combobox);
            }
            else
            {
                this._fieldSelector = new Morph.Controls.NameSelector.NameSelector();

                this._fieldSelector.SelectionChanged += (_, e) =>
                {
                    if (this.Parameter != null)
                        this.Parameter.Value = string.Join(this.GetParameter().Separator.ToString(), this._fieldSelector.SelectedItems.ToArray());
                    OnChanged(e);
                };

                this.BuildLayout(true, this._fieldSelector);
            }
        }
        else
        {
            // Without a dataset, the text is edited freely and OnTextChanged does the same
            // write-back as the other controls.
            this._textbox = ControlFactory.CreateActionTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, OnTextChanged, false);
            this.BuildLayout(true, this._textbox);
        }
    }

    private void OnTextChanged(object sender, System.EventArgs e)
    {
        if (this.Parameter != null)
            this.Parameter.Value = this.Value;
        OnChanged(e);
    }
    #region interface

    public override ParameterBase Parameter
    {
        get { return base.Parameter; }
        set
        {
            var parameter = value as ColumnSelectorParameter;
            if (parameter != null)
            {
                // Initialize runs before base.Parameter is stored, so the new control already
                // exists when Value is assigned just below.
                this.Initialize(parameter);
            }
            base.Parameter = value;
            // A null parameter reaches the Value setter only when no metadata dataset was given.
            if (parameter != null || !IsInitialized())
                this.Value = value?.Value;
        }
    }

    /// <summary>
    /// Only builds the control for the given parameter. It does not store it as Parameter or load a
    /// value, so GetParameter still returns the earlier parameter.
    /// </summary>
    public override void SetParameterForAdditionalData(ParameterBase additionalParameter)
    {
        var parameter = additionalParameter as ColumnSelectorParameter;
        if (parameter != null)
        {
            this.Initialize(parameter);
        }
    }

    public override string Value
    {
        get 
        { 
            if (IsInitialized())
            {
                // With a dataset, this relies on Parameter being a ColumnSelectorParameter whose
                // mode matches the control Initialize built.
                if (this.GetParameter().Mode == ColumnSelectorParameterMode.Single)
                {
                    return this._combobox.SelectedValue;
                }

                return string.Join(this.GetParameter().Separator.ToString(),
                    this._fieldSelector.SelectedItems.ToArray());
            }
            return this._textbox.Text;
        }
        set 
        {
            if (IsInitialized())
            {
                if (this.GetParameter().Mode == ColumnSelectorParameterMode.Single)
                {
                    // The current value is used to look up the known column names and is also
                    // passed as the selection.
                    this._combobox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.GetMetaDataset(), value), value, false);
                }
                else
                {
                    // Empty pieces are dropped, so "A;;B" with ';' yields A and B, and an empty
                    // value yields no selection.
                    var valueArray = value.Split(this.GetParameter().Separator.ToString(), System.StringSplitOptions.RemoveEmptyEntries);
                    // A calculated dataset gives the selector its field names and turns
                    // LimitedMode off. Otherwise the selector gets null for the names and
                    // LimitedMode is on.
                    this._fieldSelector.LimitedMode = !MetaDataset.IsCalculated(this.GetMetaDataset());
                    this._fieldSelector.Initialize(MetaDataset.IsCalculated(this.GetMetaDataset()) ? this.GetMetaDataset().Dataset.FieldNames : null, valueArray, true);
                }
            }
            else
            {
                this._textbox.Text = value; 
            }
        }
    }

    public MetaDataset GetMetaDataset() => this._prevMetaDataset;
    public void SetMetaDataset(MetaDataset value) => this._prevMetaDataset = value;

    /// <summary>
    /// Only the text box is backed, so this and OnBrushChanged have no effect with a metadata dataset.
    /// </summary>
    public override bool IsReadOnly
    {
        get 
        { 
            return this._textbox?.IsReadOnly ?? false; 
        }
        set 
        { 
            if (this._textbox != null) this._textbox.IsReadOnly = value; 
        }
    }

    public override void OnBrushChanged(Brush brush) => this._textbox?.SetBackground(brush);

    #endregion
}
