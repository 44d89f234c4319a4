/*
 * Edits a reorder-columns-with-list action: a second table, a column name from that table, and an
 * option for columns not in the list. ShowPropertiesOverride loads the controls from the action
 * and calls ShowColumns, which rebuilds the column combo from the chosen second table. ShowColumns
 * runs again on every table selection change. The private properties read the controls' live
 * state, so GetPropertyChangesOverride compares that state with the action before Apply copies it
 * back.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class ReorderColumnsWithListActionControl : ActionEditorBase
{
    public ReorderColumnsWithListActionControl()
    {
        this.InitializeComponent();
        // The ColumnsNotInListOption property casts between this control's SelectedIndex and the
        // enum, so the option order must match the enum's integer values.
        this.rsColumnsNotInListOption.SetEnumOptionsExcept<ReorderColumnsNotInListOption>(null);
    }

    public ReorderColumnsWithListAction CastedAction
    {
        get { return (ReorderColumnsWithListAction)base.Action; }
    }

    public override void ShowPropertiesOverride()
    {
        // The label is cleared first because the next check appends with +=, so both messages can
        // show together.
        this.lblPrevalidation.Text = null;

        if (this.GetModule().Tables.Count == 1
           && string.IsNullOrEmpty(this.CastedAction.SecondTableName))
        {
            this.lblPrevalidation.Text = string.Format(this.Localize(ResourceStrings.GetString(548610642)), this.GetModule().TypeName);
        }

        if (!Action.IsFirstInputCalculated)
        {
            this.lblPrevalidation.Text += this.Localize(ResourceStrings.GetString(548629550));
        }

        // If the action has a second table name but no resolved table, the combo is loaded from
        // the name rather than a table object.
        if (!string.IsNullOrEmpty(this.CastedAction.SecondTableName)
            && this.CastedAction.SecondTable == null)
        {
            this.cboSecondTable.LoadTables(
                this.GetModule().Tables,
                this.CastedAction.SecondTableName,
                this.CastedAction.Table,
                true,
                null);
        }
        else
        {
            this.cboSecondTable.LoadTables(
                this.GetModule().Tables,
                this.CastedAction.SecondTable,
                this.CastedAction.Table,
                null);
        }

        this.ShowColumns();

        // The option is applied last, after the combos are filled.
        this.ColumnsNotInListOption = this.CastedAction.ColumnsNotInListOption;
    }

    private void ShowColumns()
    {
        this.cboColumnName.ClearSelection();
        this.lblPrevalidation2.Text = null;

        // An unresolved stored name with the first combo entry selected gets a warning instead of
        // a column list.
        if (!string.IsNullOrEmpty(this.CastedAction.SecondTableName)
            && this.CastedAction.SecondTable == null
            && this.cboSecondTable.GetSelectedIndex() == 0)
        {
            this.lblPrevalidation2.Text = string.Format(this.Localize(ResourceStrings.GetString(548605911)), this.GetModule().TypeName);
        }
        else if (this.SecondTable != null && !MetaDataset.IsCalculated(this.SecondTable.Output))
        {
            this.lblPrevalidation2.Text = this.Localize(ResourceStrings.GetString(548605838));
        }

        // The second label is shown only when one of the checks above set text.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation2.Text), this.lblPrevalidation2);

        // Field names are offered only when the second table's output is calculated. Otherwise the
        // list holds just the stored column name, so that value stays selected.
        if (this.SecondTable != null && MetaDataset.IsCalculated(this.SecondTable.Output))
        {
            this.cboColumnName.LoadItemsFromStrings(
                this.SecondTable.Output.Dataset.FieldNames, this.CastedAction.ColumnName, false);
        }
        else
        {
            this.cboColumnName.LoadItemsFromStrings(
                new SingleItemList<string>(
                            this.CastedAction.ColumnName),
                            this.CastedAction.ColumnName,
                            false);
        }

        // The container is resized because the warning label's visibility may have changed.
        this.Container.Resize();
    }

    public override void SetInitialFocus()
    {
        this.cboSecondTable.FocusDropDown();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // When the selected table differs from the stored one, the table change is recorded. Its
        // name is recorded as well only if a table is selected.
        if (this.SecondTable != this.CastedAction.SecondTable)
        {
            propertyChanges.AddItem(ResourceStrings.GetString(548603925), this.CastedAction.SecondTable, this.SecondTable);
            if (this.SecondTable != null)
            {
                propertyChanges.AddItem(ResourceStrings.GetString(548603907), this.CastedAction.SecondTableName, this.SecondTable.Name);
            }
        }

        if (this.ColumnName != this.CastedAction.ColumnName)
        {
            propertyChanges.AddItem(ResourceStrings.GetString(548613856), this.CastedAction.ColumnName, this.ColumnName);
        }

        if (this.ColumnsNotInListOption != this.CastedAction.ColumnsNotInListOption)
        {
            propertyChanges.AddItem(ResourceStrings.GetString(548648237), this.CastedAction.ColumnsNotInListOption, this.ColumnsNotInListOption);
        }
    }

    /// <summary>
    /// The values are copied straight from the controls, so a null selected table is written
    /// through unchanged.
    /// </summary>
    public override void Apply()
    {
        this.CastedAction.SecondTable = this.SecondTable;
        CastedAction.ColumnName = this.ColumnName;
        CastedAction.ColumnsNotInListOption = ColumnsNotInListOption;
    }

    private Table SecondTable
    {
        get { return this.cboSecondTable.GetSelectedTable(); }
    }

    private string ColumnName
    {
        get { return cboColumnName.SelectedValue; }
    }

    private ReorderColumnsNotInListOption ColumnsNotInListOption
    {
        get { return (ReorderColumnsNotInListOption)rsColumnsNotInListOption.SelectedIndex; }
        set { rsColumnsNotInListOption.SelectedIndex = (int)value; }
    }

    /// <summary>
    /// Reselecting a table reloads the column list and clears the current column selection.
    /// </summary>
    private void cboSecondTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.ShowColumns();
    }
}
