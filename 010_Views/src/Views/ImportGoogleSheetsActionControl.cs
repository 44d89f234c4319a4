/*
 * Edits an import action with two settings: a toggle for the action's OffsetRange flag and a box
 * for its FloatingPointConversionErrorOption. ShowProperties loads both settings into the
 * controls, GetPropertyChanges records each one that differs as an old/new pair, and Apply writes
 * both back to the action. The dialog that hosts it gets a fixed size of 450 by 220.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views;

/// <summary>
/// Interaction logic for ActGoogleSheetImport_ImportActionControl.xaml
/// </summary>
internal sealed partial class ImportGoogleSheetsActionControl : ActionItemBase
{
    public ImportGoogleSheetsActionControl()
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        this.ConversionErrorBox.SetEnumOptionsExcept<FloatingPointConversionErrorOption>(null);
    }

    public ImportGoogleSheetsAction GetAction()
    {
        return (ImportGoogleSheetsAction)Action;
    }

    public override void ShowProperties()
    {
        SetOffsetRange(GetAction().OffsetRange);
        SetConversionErrorOption(GetAction().FloatingPointConversionErrorOption);
    }

    public override void Apply()
    {
        GetAction().OffsetRange = GetOffsetRange();
        GetAction().FloatingPointConversionErrorOption = GetConversionErrorOption();
    }

    public override void SetInitialFocus()
    {
        ConversionErrorBox.FocusSelected();
    }

    public override void GetPropertyChanges(NamedItemCollection changeList)
    {
        // With no action bound, no changes are recorded.
        if (GetAction() == null)
        {
            return;
        }

        if (GetOffsetRange() != GetAction().OffsetRange)
        {
            changeList.AddItem("OffsetRange", GetAction().OffsetRange, GetOffsetRange());
        }

        if (GetConversionErrorOption() != GetAction().FloatingPointConversionErrorOption)
        {
            changeList.AddItem("FloatingPointConversionErrorOption", GetAction().FloatingPointConversionErrorOption, GetConversionErrorOption());
        }
    }

    public override System.Windows.Size DialogSize
    {
        get
        {
            return new System.Windows.Size(450, 220);
        }
    }

    /// <summary>
    /// The toggle is inverted relative to the property: a checked toggle means OffsetRange is
    /// false. For example, SetOffsetRange(true) unchecks it and GetOffsetRange then returns true,
    /// so both methods must keep the same inversion.
    /// </summary>
    public bool GetOffsetRange()
    {
        return this.OffsetToggle.IsChecked.Value == false;
    }

    public void SetOffsetRange(bool value)
    {
        this.OffsetToggle.IsChecked = !value;
    }

    public FloatingPointConversionErrorOption GetConversionErrorOption()
    {
        // The selected index is cast straight to the enum, so index 0 stands for the enum's first
        // member, and so on.
        return (FloatingPointConversionErrorOption)this.ConversionErrorBox.SelectedIndex;
    }

    public void SetConversionErrorOption(FloatingPointConversionErrorOption value)
    {
        this.ConversionErrorBox.SelectedIndex = (int)value;
    }
}
