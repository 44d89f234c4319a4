using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
  /// <summary>
  /// Interaction logic for SelectColumnsWithLookupActionControl.xaml
  /// </summary>
  internal partial class SelectColumnsWithLookupActionControl
  {
    public SelectColumnsWithLookupActionControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Neemt de Transformation in gecast-de vorm (geen conversietijd)
    /// </summary>
    public SelectColumnsWithLookupAction CastedTransformation
    {
      get { return (SelectColumnsWithLookupAction) Action; }
    }

    /// <summary>
    /// De gekozen kolom in de opzoektabel.
    /// </summary>
    public string LookupColumnName
    {
      get
      {
        return cboLookupColumnName.SelectedValue;
      }
    }

    /// <summary>
    /// De gekozen opzoektabel.
    /// </summary>
    private Table LookupTable
    {
      get
      {
        return cboLookupTable.GetSelectedTable();
      }
    }

    private bool IgnoreCase
    {
      get
      {
        // Assumes the checkbox is never in the indeterminate state; Value throws on null.
        return chkIgnoreCase.IsChecked.Value;
      }
      set
      {
        chkIgnoreCase.IsChecked = value;
      }
    }

    /// <summary>
    /// Laat de huidige waarde zien
    /// </summary>
    public override void ShowPropertiesOverride()
    {
      // The header shows only when the project has a single table and no lookup table name is
      // stored yet.
      WpfUtil.SetVisibility(GetModule().Tables.Count == 1 && string.IsNullOrEmpty(CastedTransformation.LookupTableName), lblPrevalidation1);
      // Detached while the chooser is reloaded so loading does not run ShowLookupTableColumns; it
      // runs once explicitly after reattaching.
      cboLookupTable.SelectedItemChanged -= cboLookupTable_SelectionChanged;
      // A stored name without a resolved table is kept as a pending new table entry instead of
      // being lost.
      if (!string.IsNullOrEmpty(CastedTransformation.LookupTableName) && CastedTransformation.LookupTable == null)
        cboLookupTable.LoadTables(GetModule().Tables, CastedTransformation.LookupTableName, CastedTransformation.Table, true, null);
      else
        cboLookupTable.LoadTables(GetModule().Tables, CastedTransformation.LookupTable, CastedTransformation.Table, null);
      cboLookupTable.SelectedItemChanged += cboLookupTable_SelectionChanged;
      // Must follow loading the chooser, because the column list depends on the selected table.
      ShowLookupTableColumns();
      IgnoreCase = CastedTransformation.IgnoreCase;
    }

    /// <summary>
    /// Zet de eerste focus neer op de tabelkeuze
    /// </summary>
    public override void SetInitialFocus()
    {
      cboLookupTable.FocusDropDown();
    }

    /// <summary>
    /// <para>Controleert en noteert wijzigingen vergeleken met de oorspronkelijke waarde.</para>
    /// <para>De onderklasse hoeft alleen de eigenschappen die hij behandelt te testen.</para>
    /// </summary>
    /// <param name="propertyChanges">De verzameling van wijzigingen die eventueel op te halen is na aanroepen</param>
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      if (LookupColumnName != CastedTransformation.LookupColumnName)
      {
        var oldCol = CastedTransformation.LookupColumnName;
        propertyChanges.Add("LookupColumnName", oldCol, LookupColumnName);
      }
      // Compared by reference: picking another Table object with the same name still counts as a
      // change.
      if (LookupTable != CastedTransformation.LookupTable)
      {
        propertyChanges.Add("LookupTable", CastedTransformation.LookupTable, LookupTable);
        // The name is only recorded for a real table; clearing the selection leaves the stored
        // name as it was.
        if (LookupTable != null)
        {
          propertyChanges.Add("LookupTableName", CastedTransformation.LookupTableName, LookupTable.Name);
        }
      }
      if (IgnoreCase != CastedTransformation.IgnoreCase)
      {
        propertyChanges.Add("IgnoreCase", CastedTransformation.IgnoreCase, IgnoreCase);
      }

    }

    /// <summary>
    /// <para>Past de wijzigingen die in de controls gemaakt zijn toe op de huidige property.</para>
    /// </summary>
    public override void Apply()
    {
      CastedTransformation.LookupColumnName = LookupColumnName;
      // LookupTableName is not assigned here, only LookupTable.
      CastedTransformation.LookupTable = LookupTable;
      CastedTransformation.IgnoreCase = IgnoreCase;
    }

    /// <summary>
    /// <para>Controleert de invoer.</para>
    /// </summary>
    /// <returns>True als de invoerwaarden kloppen. De eigenschappen mogen dan gewijzigd zijn.</returns>
    public override bool Validate()
    {
      if (!cboLookupTable.EnsureSelected(Cs.SelectedTable, null)) return false;
      if (!cboLookupColumnName.ValidateSelection(Cs.LookupSelectedColumnName, null)) return false; 
      // Dependency checking only applies once a table is selected; an empty selection is left to
      // the earlier checks.
      if (LookupTable != null && !ValidationHelper.ValidateTableDependency(Action, LookupTable, cboLookupTable, Cs.LookupTableDependsOnArrivingEarlier))
        return false; 
      return true;
    }

    private void ShowLookupTableColumns()
    {
      // Column controls show when a table is selected or a name is pending, even if its columns
      // are unknown.
      WpfUtil.SetVisibility((LookupTable != null || !string.IsNullOrEmpty(CastedTransformation.LookupTableName)), tbLookupColumnName, cboLookupColumnName);
      lblPrevalidation2.Text = null;
      // Index 0 is the pending entry that LoadTables adds (its placeholder), whose output cannot be calculated
      // yet.
      if (!string.IsNullOrEmpty(CastedTransformation.LookupTableName) && CastedTransformation.LookupTable == null && cboLookupTable.GetSelectedIndex() == 0)
        lblPrevalidation2.Text = Cs.TableNotCalculated;
      else if (LookupTable != null && ! MetaDataset.IsCalculated(LookupTable.Output)) lblPrevalidation2.Text = Cs.TableNotCalculated;
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation2.Text), lblPrevalidation2);
      // Without calculated output only the stored column name is offered, so an existing choice
      // survives until the table is calculated.
      if (LookupTable != null && MetaDataset.IsCalculated(LookupTable.Output))
        cboLookupColumnName.Initialize(LookupTable.Output.Dataset.FieldNames, CastedTransformation.LookupColumnName);
      else
        cboLookupColumnName.Initialize(new[] { CastedTransformation.LookupColumnName }, CastedTransformation.LookupColumnName);
      // Visibility changes above alter the layout, so children are positioned again.
      Container?.Resize();
    }

    private void cboLookupTable_SelectionChanged(object sender, System.EventArgs e)
    {
      ShowLookupTableColumns();
    }
  }
}
