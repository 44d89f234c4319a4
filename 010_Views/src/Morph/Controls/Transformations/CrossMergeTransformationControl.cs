/*
 * Edits a cross merge action: the user picks a second table from a combo box and uses a two-option
 * selector to merge either all of its columns or only a chosen list. ShowPropertiesOverride copies
 * the action into the controls. ShowColumns sets which parts and hints are visible and what the
 * column list offers, and both change handlers rerun it. Validate checks the choices,
 * GetPropertyChangesOverride reports each differing field, and Apply writes the controls back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
  internal partial class CrossMergeActionControl : ActionEditorBase
  {
    public CrossMergeActionControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Typed view of the base editor's Action; the explicit cast throws if the editor holds another
    /// action type.
    /// </summary>
    public CrossMergeAction CastedTransformation
    {
      get
      {
        return (CrossMergeAction) this.Action;
      }
    }

    public override void ShowPropertiesOverride()
    {
      // Handlers are detached while the controls are filled so that loading tables and setting the
      // merge mode do not each run ShowColumns; removing them first also keeps repeated calls from
      // subscribing twice.
      this.cboSecondTable.SelectedItemChanged -= new SelectionChangedEventHandler(this.cboSecondTable_SelectionChanged);
      this.rsMergeAllColumns.SelectionChanged -= new SelectionChangedHandler(this.rsMergeAllColumns_SelectionChanged);
      this.lblPrevalidation1.Text = null;
      // A hint appears when the module holds just one table and the action names no second table.
      if (this.GetModule().Tables.Count == 1 && string.IsNullOrEmpty(this.CastedTransformation.SecondTableName))
        this.lblPrevalidation1.Text = ResourceStrings.Lookup(1419644155);
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation1.Text), this.lblPrevalidation1);
      ActionBase castedTransformation1 = this.CastedTransformation;
      string secondTableName1 = castedTransformation1.SecondTableName;
      // When a name is stored but no table object is resolved for it, the combo is loaded by that
      // name; otherwise the stored table object, which may be null, is passed.
      if (!string.IsNullOrEmpty(secondTableName1) && castedTransformation1.SecondTable == null)
        this.cboSecondTable.LoadTables(this.GetModule().Tables, secondTableName1, castedTransformation1.Table, true, null);
      else
        this.cboSecondTable.LoadTables(this.GetModule().Tables, castedTransformation1.SecondTable, castedTransformation1.Table, null);
      this.MergeAllColumns = this.CastedTransformation.MergeAllColumns;
      this.cboSecondTable.SelectedItemChanged += new SelectionChangedEventHandler(this.cboSecondTable_SelectionChanged);
      this.rsMergeAllColumns.SelectionChanged += new SelectionChangedHandler(this.rsMergeAllColumns_SelectionChanged);
      this.ShowColumns();
    }

    public override void SetInitialFocus()
    {
      this.cboSecondTable.FocusDropDown();
    }

    /// <summary>
    /// Each entry pairs a label with the action's value and the editor's value. A changed table
    /// also records its name, but only when a table is now selected. Columns are compared only in
    /// selected-columns mode.
    /// </summary>
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      Table secondTable = this.SecondTable;
      ActionBase castedTransformation = this.CastedTransformation;
      if (secondTable != castedTransformation.SecondTable)
      {
        propertyChanges.Add(ResourceStrings.Lookup(1419644095), (object) castedTransformation.SecondTable, (object) secondTable);
        if (this.SecondTable != null)
          propertyChanges.Add(ResourceStrings.Lookup(1419644237), (object) castedTransformation.SecondTableName, (object) ((ModelObject) this.SecondTable).Name);
      }
      if (this.MergeAllColumns != this.CastedTransformation.MergeAllColumns)
        propertyChanges.Add(ResourceStrings.Lookup(1419644263), (object) this.CastedTransformation.MergeAllColumns, (object) this.MergeAllColumns);
      if (this.MergeAllColumns)
        return;
      if (!CollectionUtil.AreSetsEqual<string>(this.CastedTransformation.Columns, this.ctlColumns.SelectedItems, null))
        propertyChanges.Add(ResourceStrings.Lookup(1419661507), (object) this.CastedTransformation.Columns, (object) new StringCollection((IEnumerable<string>) this.ctlColumns.SelectedItems));
    }

    public override void Apply()
    {
      this.CastedTransformation.SecondTable = this.SecondTable;
      this.CastedTransformation.MergeAllColumns = this.MergeAllColumns;
      // In merge-all mode the action's stored column list is left as it was.
      if (!this.MergeAllColumns)
        this.CastedTransformation.Columns = new StringCollection(this.ctlColumns.SelectedItems);
    }

    public override bool Validate()
    {
      if (!this.cboSecondTable.EnsureSelected(ResourceStrings.Lookup(1419644281), null))
        return false;
      Table secondTable = this.SecondTable;
      // The second table is checked (it must not depend on this one) only once a table is selected; an empty selection has
      // already been judged by EnsureSelected above.
      if ((object) secondTable != null && !ValidationHelper.ValidateTableDependency(this.Action, secondTable, this.cboSecondTable, ResourceStrings.Lookup(1419644174)))
        return false;
      // Column choices matter only in selected-columns mode.
      return this.MergeAllColumns || this.ctlColumns.Validate();
    }

    private void ShowColumns()
    {
      // Nothing past the table choice is shown while there is neither a stored second table name
      // nor a current selection.
      if (string.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.SecondTable == null)
      {
        WpfUtil.SetVisibility(false, this.rsMergeAllColumns, this.lblPrevalidation2, this.ctlColumns);
      }
      else
      {
        WpfUtil.SetVisibility(true, this.rsMergeAllColumns);
        WpfUtil.SetVisibility(!this.MergeAllColumns, this.ctlColumns);
        if (this.MergeAllColumns)
          WpfUtil.SetVisibility(false, this.lblPrevalidation2);
        if (!this.MergeAllColumns)
        {
          string str;
          // First hint: a name is stored, but neither the action nor the combo resolves it to a
          // table. Second hint: a table is selected, but its output is not calculated.
          if (!string.IsNullOrEmpty(this.CastedTransformation.SecondTableName) && this.CastedTransformation.SecondTable == null && this.SecondTable == null)
            str = ResourceStrings.Lookup(1419644202);
          else if (this.SecondTable != null && !MetaDataset.IsCalculated(this.SecondTable.Output))
            str = ResourceStrings.Lookup(1419644405);
          else
            str = null;
          this.lblPrevalidation2.Text = str;
          WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblPrevalidation2.Text), this.lblPrevalidation2);
          // Only a selected table with calculated output supplies field names; otherwise the list
          // runs in limited mode with just the stored columns.
          if (this.SecondTable != null && MetaDataset.IsCalculated(this.SecondTable.Output))
          {
            this.ctlColumns.LimitedMode = false;
            this.ctlColumns.Initialize(this.SecondTable.Output.Dataset.FieldNames, this.CastedTransformation.Columns, true);
          }
          else
          {
            this.ctlColumns.LimitedMode = true;
            this.ctlColumns.Initialize(null, this.CastedTransformation.Columns, true);
          }
        }
      }
      // Container may be null; when it is present, it is resized to fit the changed visibility.
      this.Container?.Resize();
    }

    private void cboSecondTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.ShowColumns();
    }

    private void rsMergeAllColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
    {
      this.ShowColumns();
    }

    private Table SecondTable
    {
      get
      {
        return this.cboSecondTable.GetSelectedTable();
      }
    }

    /// <summary>
    /// Selector index 0 means merge all columns, and any other index means selected columns; for
    /// example, setting false selects index 1.
    /// </summary>
    private bool MergeAllColumns
    {
      get
      {
        return this.rsMergeAllColumns.SelectedIndex == 0;
      }
      set
      {
        this.rsMergeAllColumns.SelectedIndex = value ? 0 : 1;
      }
    }
  }
}
