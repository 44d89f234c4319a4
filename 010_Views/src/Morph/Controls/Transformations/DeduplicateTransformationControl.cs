/*
 * Edits a deduplicate action, where a two-option selector chooses between comparing all columns
 * and comparing only a chosen list. ShowPropertiesOverride loads the mode and calls ShowColumns,
 * which also reruns whenever the selector changes. Validate, GetPropertyChangesOverride and Apply
 * then read the same controls.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Windows;
using Views;

namespace Morph.Controls.Transformations
{
  internal partial class DeduplicateActionControl : ActionEditorBase
  {
    public DeduplicateActionControl()
    {
      this.InitializeComponent();
    }

    public DeduplicateAction CastedTransformation
    {
      get
      {
        return (DeduplicateAction) this.Action;
      }
    }

    public override void ShowPropertiesOverride()
    {
      this.CompareAllColumns = this.CastedTransformation.CompareAllColumns;
      this.ShowColumns();
    }

    public override void SetInitialFocus()
    {
      this.rsColumns.FocusSelected();
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      if (this.CompareAllColumns != this.CastedTransformation.CompareAllColumns)
        propertyChanges.Add(ResourceStrings.Lookup(1419644444), (object) this.CastedTransformation.CompareAllColumns, (object) this.CompareAllColumns);
      // Unlike in the cross merge editor, the column list is compared whichever mode is chosen.
      if (!CollectionUtil.AreSetsEqual<string>(this.CastedTransformation.ColumnNames, this.ctlColumns.SelectedItems, null))
        propertyChanges.Add(ResourceStrings.Lookup(1419643843), (object) this.CastedTransformation.ColumnNames, (object) new StringCollection((IEnumerable<string>) this.ctlColumns.SelectedItems));
    }

    public override void Apply()
    {
      this.CastedTransformation.CompareAllColumns = this.CompareAllColumns;
      // Compare-all mode stores an empty column list rather than keeping the previous one.
      if (this.CompareAllColumns)
      {
        this.CastedTransformation.ColumnNames = new StringCollection();
      }
      else
      {
        this.CastedTransformation.ColumnNames = new StringCollection(this.ctlColumns.SelectedItems);
      }
    }

    public override bool Validate()
    {
      // The column list is validated only when specific columns are compared.
      return this.CompareAllColumns || this.ctlColumns.Validate();
    }

    private void ShowColumns()
    {
      if (this.CompareAllColumns)
      {
        WpfUtil.SetVisibility(false, this.lblPrevalidation, this.ctlColumns);
      }
      else
      {
        WpfUtil.SetVisibility(true, this.ctlColumns);
        // Without a calculated first input there are no field names, so a hint is shown and the
        // list offers only the stored names in limited mode; otherwise it lists the input's field
        // names.
        if (!this.Action.IsFirstInputCalculated)
        {
          WpfUtil.SetVisibility(true, this.lblPrevalidation);
          this.ctlColumns.LimitedMode = true;
          this.ctlColumns.Initialize(null, this.CastedTransformation.ColumnNames, true);
        }
        else
        {
          WpfUtil.SetVisibility(false, this.lblPrevalidation);
          this.ctlColumns.LimitedMode = false;
          this.ctlColumns.Initialize(this.Action.FirstInput.Dataset.FieldNames, this.CastedTransformation.ColumnNames, true);
        }
      }
      // Container may be null; when it is present, it is resized after the visibility change.
      this.Container?.Resize();
    }

    private void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
    {
      this.ShowColumns();
    }

    /// <summary>
    /// Index 0 of the selector means compare all columns; setting false selects index 1.
    /// </summary>
    private bool CompareAllColumns
    {
      get
      {
        return this.rsColumns.SelectedIndex == 0;
      }
      set
      {
        this.rsColumns.SelectedIndex = value ? 0 : 1;
      }
    }
  }
}
