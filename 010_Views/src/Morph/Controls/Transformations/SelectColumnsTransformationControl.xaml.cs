using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
  /// <summary>
  ///   Interaction logic for SelectColumnsTransformationControl.xaml
  /// </summary>
  internal partial class SelectColumnsTransformationControl
  {
    public SelectColumnsTransformationControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Neemt de Transformation in gecast-de vorm (geen conversietijd)
    /// </summary>
    public SelectColumnsTransformation CastedTransformation
    {
      get { return (SelectColumnsTransformation) GetAction(); }
    }

    /// <summary>
    /// Laat de huidige waarde zien
    /// </summary>
    public override void ShowPropertiesOverride()
    {
      // When the first input has not been calculated its field names are unknown, so the picker
      // runs in local mode with only the stored names and the user may type names that need not
      // exist.
      if (!GetAction().IsFirstInputCalculated)
      {
        WpfUtil.SetVisibility(true, lblPrevalidation);
        ctlColumns.SetLocalMode(true);
        ctlColumns.Load(null, CastedTransformation.ColumnNames, true);
        tbTitle.Text = "Kies één of meer kolommen om te behouden (als ze bestaan)";
        return;
      }
      WpfUtil.SetVisibility(false, lblPrevalidation);
      ctlColumns.SetLocalMode(false);
      // With a calculated input the picker offers the input's field names and preselects the
      // stored ones.
      ctlColumns.Load(GetAction().FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
      tbTitle.Text = "Kies één of meer van deze kolommen om te behouden";
    }

    /// <summary>
    /// Zet de eerste focus neer op de kolomkeuze
    /// </summary>
    public override void SetInitialFocus()
    {
      ctlColumns.FocusInput();
    }

    /// <summary>
    /// <para>Controleert en noteert wijzigingen vergeleken met de oorspronkelijke waarde.</para>
    /// <para>De onderklasse hoeft alleen de eigenschappen die hij behandelt te testen.</para>
    /// </summary>
    /// <param name="propertyChanges">De verzameling van wijzigingen die eventueel op te halen is na aanroepen</param>
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      // Compared as sets, so reordering the same names records no change.
      if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.GetItems()))
      {
        // A fresh collection is recorded so the new value does not share the picker's list.
        propertyChanges.Add("ColumnNames", CastedTransformation.ColumnNames, new StringCollection(ctlColumns.GetItems()));
      }
    }

    /// <summary>
    /// <para>Past de wijzigingen die in de controls gemaakt zijn toe op de huidige property.</para>
    /// </summary>
    public override void Apply()
    {
      // Must store the same content that GetPropertyChangesOverride recorded as the new value.
      CastedTransformation.ColumnNames = new StringCollection(ctlColumns.GetItems());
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
