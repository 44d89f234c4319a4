/*
 * Edits two settings of an Excel import action in a properties dialog. ShowProperties copies the
 * action's offset-range flag and floating-point error option into a toggle and a combo box, Apply
 * writes them back, and GetPropertyChanges reports which of them differ before Apply runs. Every
 * member reaches the action through GetImportAction, and the combo's index maps one-to-one onto
 * the enum.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using RadioButton = System.Windows.Controls.RadioButton;


namespace Views;

internal sealed partial class ExcelImportOptionsDialog : ActionItemBase
{
    public ExcelImportOptionsDialog()
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        floatingPointCombo.SetEnumOptionsExcept<Morph.CSContracts.FloatingPointConversionErrorOption>(null);
    }

    /// <summary>
    /// Casts the base class's Action. A null Action yields null, which GetPropertyChanges checks
    /// for, while an Action of another type throws.
    /// </summary>
    public ImportExcelAction GetImportAction()
    {
        return (ImportExcelAction)Action;
    }


    public override void ShowProperties()
    {
        SetOffsetRange(GetImportAction().OffsetRange);
        SetFloatingPointOption(GetImportAction().FloatingPointConversionErrorOption);
    }

    public override void Apply()
    {
        GetImportAction().OffsetRange = GetOffsetRange();
        GetImportAction().FloatingPointConversionErrorOption = GetFloatingPointOption();
    }

    public override void SetInitialFocus()
    {
        floatingPointCombo.FocusSelected();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (GetImportAction() == null)
        {
            return;
        }

        // Each entry carries the old value from the action, then the new value from the controls.
        // For example, action OffsetRange true with the toggle checked gives (OffsetRange, true,
        // false).
        if (GetOffsetRange() != GetImportAction().OffsetRange)
        {
            propertyChanges.AddItem(nameof(ImportExcelAction.OffsetRange), GetImportAction().OffsetRange, GetOffsetRange());
        }

        if (GetFloatingPointOption() != GetImportAction().FloatingPointConversionErrorOption)
        {
            propertyChanges.AddItem(nameof(ImportExcelAction.FloatingPointConversionErrorOption), GetImportAction().FloatingPointConversionErrorOption, GetFloatingPointOption());
        }
    }

    public override Size DialogSize => new(Localizer.LocalizeDouble(this, "Width", 450.0), 220.0);

    /// <summary>
    /// The toggle shows the inverse of the setting: checked means OffsetRange is false.
    /// SetOffsetRange inverts the same way, so a round trip leaves the value unchanged.
    /// </summary>
    public bool GetOffsetRange()
    {
        return !offsetToggle.IsChecked!.Value;
    }

    public void SetOffsetRange(bool value)
    {
        offsetToggle.IsChecked = !value;
    }

    public Morph.CSContracts.FloatingPointConversionErrorOption GetFloatingPointOption()
    {
        return (Morph.CSContracts.FloatingPointConversionErrorOption)floatingPointCombo.SelectedIndex;
    }

    public void SetFloatingPointOption(Morph.CSContracts.FloatingPointConversionErrorOption value)
    {
        floatingPointCombo.SelectedIndex = (int)value;
    }
}
