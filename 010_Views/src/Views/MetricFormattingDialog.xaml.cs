/*
 * Lets the user edit a metric number format in a modal dialog. EditFormat hands the dialog an
 * existing definition before it is shown. On load, that definition's values go into the controls.
 * On OK, the control values are written back into the same stored definition, and the dialog
 * closes with a true result. Two check boxes enable or disable their groups of controls, both when
 * the settings are first shown and whenever either box changes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.Wpf.Common.Utils;
using System.Windows;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed partial class MetricFormatDialog
  {
    /// <summary>
    /// Definition being edited. It must be assigned before the window loads, because WindowLoaded
    /// reads it through GetFormat; EditFormat does this right after construction.
    /// </summary>
    private MetricFormatDefinition _metricFormatDefinition;

    public MetricFormatDialog()
    {
      InitializeComponent();
      // Fills the decimal-places choices with the integers produced by CollectionUtil.IntList(0,
      // 8). The DecimalPlaces getter casts the selected item back to int.
      DecimalPlacesSelector.ItemsSource = CollectionUtil.IntList(0, 8);
    }

    public MetricFormatDefinition GetFormat()
    {
      return _metricFormatDefinition;
    }

    /// <summary>
    /// Copies every setting into its control, then refreshes enabled states so they match the check
    /// boxes that were just loaded.
    /// </summary>
    void PutSettingsIntoControls(MetricFormatDefinition definition)
    {
      NoFormatting = definition.NoFormatting;
      DecimalSeparator = definition.DecimalSeparator;
      DecimalPlaces = definition.DecimalPlaces;
      ThousandSeparator = definition.ThousandSeparator;
      NegativeNumberFormat = definition.NegativeNumberFormat;
      NoScaling = definition.NoScaling;
      ThousandsScalingPrefix = definition.ThousandsScalingPrefix;
      MillionsScalingPrefix = definition.MillionsScalingPrefix;
      BillionsScalingPrefix = definition.BillionsScalingPrefix;
      EnableDisableMiscellaneous();
    }

    /// <summary>
    /// Writes every control value into the stored definition. It always returns true, so OkClicked
    /// always closes the dialog with a true result.
    /// </summary>
    bool PutControlSettingsIntoDefinition()
    {
      _metricFormatDefinition.NoFormatting = NoFormatting;
      _metricFormatDefinition.DecimalSeparator = DecimalSeparator;
      _metricFormatDefinition.DecimalPlaces = DecimalPlaces;
      _metricFormatDefinition.ThousandSeparator = ThousandSeparator;
      _metricFormatDefinition.NegativeNumberFormat = NegativeNumberFormat;
      _metricFormatDefinition.NoScaling = NoScaling;
      _metricFormatDefinition.ThousandsScalingPrefix = ThousandsScalingPrefix;
      _metricFormatDefinition.MillionsScalingPrefix = MillionsScalingPrefix;
      _metricFormatDefinition.BillionsScalingPrefix = BillionsScalingPrefix;
      return true;
    }

    void WindowLoaded(object sender, RoutedEventArgs e)
    {
      PutSettingsIntoControls(GetFormat());
    }

    void NoFormattingChanged(object sender, RoutedEventArgs e)
    {
      EnableDisableMiscellaneous();
    }

    void NoScalingChanged(object sender, RoutedEventArgs e)
    {
      EnableDisableMiscellaneous();
    }

    void OkClicked(object sender, RoutedEventArgs e)
    {
      if (PutControlSettingsIntoDefinition())
      {
        DialogResult = true;
      }
    }

    bool NoFormatting
    {
      // Reads the nullable IsChecked through Value, which assumes the box is never left
      // indeterminate.
      get { return NoFormattingCheckBox.IsChecked.Value; }
      set { NoFormattingCheckBox.IsChecked = value; }
    }

    DecimalSeparator DecimalSeparator
    {
      get { return DecimalSeparatorCombo.SelectedEnumValue<DecimalSeparator>(); }
      set { DecimalSeparatorCombo.Initialize(value); }
    }

    int DecimalPlaces
    {
      // Needs an item to be selected, since a null SelectedValue cannot be cast to int.
      get { return (int)DecimalPlacesSelector.SelectedValue; }
      set { DecimalPlacesSelector.SelectedValue = value; }
    }

    NegativeNumberFormat NegativeNumberFormat
    {
      get { return NegativeFormatCombo.SelectedEnumValue<NegativeNumberFormat>(); }
      set { NegativeFormatCombo.Initialize(value); }
    }

    ThousandSeparator ThousandSeparator
    {
      get { return ThousandSeparatorCombo.SelectedEnumValue<ThousandSeparator>(); }
      set { ThousandSeparatorCombo.Initialize(value); }
    }

    bool NoScaling
    {
      get { return NoScalingCheckBox.IsChecked.Value; }
      set { NoScalingCheckBox.IsChecked = value; }
    }

    string ThousandsScalingPrefix
    {
      get { return ThousandsPrefixBox.Text; }
      set { ThousandsPrefixBox.Text = value; }
    }

    string MillionsScalingPrefix
    {
      get { return MillionsPrefixBox.Text; }
      set { MillionsPrefixBox.Text = value; }
    }

    string BillionsScalingPrefix
    {
      get { return BillionsPrefixBox.Text; }
      set { BillionsPrefixBox.Text = value; }
    }

    /// <summary>
    /// Each check box turns off its own group. For example, with NoFormatting true and NoScaling
    /// false, the separator, decimal-places and negative-format controls are disabled while the
    /// three prefix boxes stay enabled.
    /// </summary>
    void EnableDisableMiscellaneous()
    {
      WpfUtil.EnableControls(!NoFormatting, DecimalSeparatorCombo,  DecimalPlacesSelector, ThousandSeparatorCombo,NegativeFormatCombo);
      WpfUtil.EnableControls(!NoScaling, ThousandsPrefixBox, MillionsPrefixBox, BillionsPrefixBox);
    }

    /// <summary>
    /// Returns the value of ShowDialog: true after OK, and false if the window is closed any other
    /// way.
    /// </summary>
    public static bool EditFormat(MetricFormatDefinition existingDefinition, Window owner)
    {
      MetricFormatDialog dialog = new MetricFormatDialog();
      dialog._metricFormatDefinition = existingDefinition;
      dialog.Owner = owner;
      return dialog.ShowDialog().Value;
    }
  }
}
