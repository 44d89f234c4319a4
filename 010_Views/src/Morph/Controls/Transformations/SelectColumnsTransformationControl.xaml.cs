using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
  /// <summary>
  ///   Interaction logic for SelectColumnsActionControl.xaml
  /// </summary>
  internal partial class SelectColumnsActionControl
  {
    public SelectColumnsActionControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Neemt de Transformation in gecast-de vorm (geen conversietijd)
    /// </summary>
    public SelectColumnsAction CastedTransformation
    {
      get { return (SelectColumnsAction) Action; }
    }

    /// <summary>
    /// Laat de huidige waarde zien
    /// </summary>
    public override void ShowPropertiesOverride()
    {
      // When the first input has not been calculated its field names are unknown, so the picker
      // runs in local mode with only the stored names and the user may type names that need not
      // exist.
      if (!Action.IsFirstInputCalculated)
      {
        WpfUtil.SetVisibility(true, lblPrevalidation);
        ctlColumns.LimitedMode = true;
        ctlColumns.Initialize(null, CastedTransformation.ColumnNames, true);
        tbTitle.Text = "Kies één of meer kolommen om te behouden (als ze bestaan)";
        return;
      }
      WpfUtil.SetVisibility(false, lblPrevalidation);
      ctlColumns.LimitedMode = false;
      // With a calculated input the picker offers the input's field names and preselects the
      // stored ones.
      ctlColumns.Initialize(Action.FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
      tbTitle.Text = "Kies één of meer van deze kolommen om te behouden";
    }

    /// <summary>
    /// Zet de eerste focus neer op de kolomkeuze
    /// </summary>
    public override void SetInitialFocus()
    {
      ctlColumns.Focus();
    }

    /// <summary>
    /// <para>Controleert en noteert wijzigingen vergeleken met de oorspronkelijke waarde.</para>
    /// <para>De onderklasse hoeft alleen de eigenschappen die hij behandelt te testen.</para>
    /// </summary>
    /// <param name="propertyChanges">De verzameling van wijzigingen die eventueel op te halen is na aanroepen</param>
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      // Compared as sets, so reordering the same names records no change.
      if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
      {
        // A fresh collection is recorded so the new value does not share the picker's list.
        propertyChanges.Add("ColumnNames", CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
      }
    }

    /// <summary>
    /// <para>Past de wijzigingen die in de controls gemaakt zijn toe op de huidige property.</para>
    /// </summary>
    public override void Apply()
    {
      // Must store the same content that GetPropertyChangesOverride recorded as the new value.
      CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
    }

    /// <summary>
    /// <para>Controleert de invoer.</para>
    /// </summary>
    /// <returns>True als de invoerwaarden kloppen. De eigenschappen mogen dan gewijzigd zijn.</returns>
    public override bool Validate()
    {
      return ctlColumns.Validate();
    }
  }
}
