using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

/// <summary>
/// Edits the value of a parameter, offering the column names of a
/// MetaDataset when the parameter is a column selector.
/// </summary>
sealed partial class ColumnSelectorEditor : ParameterEditorBase2
{
    #region private variables

    /// <summary>
    /// Holds the TextBox that is used when the parameter is not a column selector.
    /// </summary>
    private ActionTextBox m_textbox;
    /// <summary>
    /// Holds the list from which a single column is chosen.
    /// </summary>
    private FilterableSortableView m_combobox;
    /// <summary>
    /// Holds the selector from which several columns are chosen.
    /// </summary>
    private FieldNameSelector m_listbox;
    /// <summary>
    /// Holds the MetaDataset whose columns are offered.
    /// </summary>
    private MetaDataset m_dataset;

    #endregion

    public ColumnSelectorEditor(MetaDataset dataset)
    {
        SetDataset(dataset);
    }

    public override ParameterBase Parameter
    {
        get
        {
            return base.Parameter;
        }
        set
        {
            // The column selector is stored before base.Parameter and Value are set, because the
            // Value setter checks IsColumnSelector to pick which control to fill.
            if (value is ColumnSelectorParameter columnSelector)
            {
                SetColumnSelectorParameter(columnSelector);
            }
            base.Parameter = value;
            // A null parameter gives a null Value.
            Value = value?.Value;
        }
    }

    /// <summary>
    /// Only a ColumnSelectorParameter is taken; any other parameter is ignored.
    /// </summary>
    public override void SetParameterForAdditionalData(ParameterBase parameter)
    {
        if (parameter is ColumnSelectorParameter columnSelector)
        {
            SetColumnSelectorParameter(columnSelector);
        }
    }

    public override string Value
    {
        get
        {
            if (IsColumnSelector())
            {
                if (GetColumnSelectorParameter().Mode == ColumnSelectorParameterMode.Single)
                {
                    return m_combobox.SelectedValue;
                }
                // In multiple mode the chosen columns are joined with the parameter's separator,
                // for example "A;B" when the separator is ';'.
                return string.Join(GetColumnSelectorParameter().Separator.ToString(), (IEnumerable<string>)m_listbox.SelectedItems);
            }
            return m_textbox.Text;
        }
        set
        {
            if (IsColumnSelector())
            {
                if (GetColumnSelectorParameter().Mode == ColumnSelectorParameterMode.Single)
                {
                    // The known column names of the dataset are offered, with value as the current
                    // selection.
                    m_combobox.SetItemsFromStrings(MetaDataset.GetKnownColumnNames(GetDataset(), value), value, false);
                    return;
                }
                // A null value gives no columns, and empty entries are dropped, so "A;;B" gives A
                // and B.
                string[] columns = (value ?? string.Empty).Split(GetColumnSelectorParameter().Separator.ToString(), StringSplitOptions.RemoveEmptyEntries);
                // Limited mode is on unless the dataset is calculated; only a calculated dataset
                // passes its field names to the selector.
                m_listbox.LimitedMode = !MetaDataset.IsCalculated(GetDataset());
                m_listbox.Initialize(MetaDataset.IsCalculated(GetDataset()) ? GetDataset().Dataset.FieldNames : null, columns, true);
                return;
            }
            m_textbox.Text = value;
        }
    }

    /// <summary>
    /// Only the TextBox is affected; the column controls ignore this setting.
    /// </summary>
    public override bool IsReadOnly
    {
        get
        {
            return ((TextBoxBase)m_textbox).IsReadOnly;
        }
        set
        {
            ((TextBoxBase)m_textbox).IsReadOnly = value;
        }
    }
}
