/*
 * Editor for a character verification condition, with a used toggle, a contains choice and a
 * characters box. LoadState copies the condition into the controls, LogChanges records the
 * differences, and SaveState writes them back. IsUsed gates the rest: when it is off, the other
 * controls are disabled. While it is off, LogChanges and SaveState leave Contains, Characters and
 * the base state untouched, so the stored values are kept.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class VerificationConditionEditor2 : ActionEditorBase2
{
    public VerificationConditionEditor2()
    {
        InitializeComponent();
        CharactersBox.HideListOption();
    }

    public VerificationConditionCharacters GetVerificationCondition()
    {
        // The cast throws InvalidCastException if the condition is of another type.
        return (VerificationConditionCharacters) GetCondition();
    }

    protected override void LoadState()
    {
        base.LoadState();
        DisplayTextBox.Text = GetVerificationCondition().DisplayText;
        SetIsUsed(GetVerificationCondition().IsUsed);
        SetContains(GetVerificationCondition().Contains);
        // Characters is cloned, so edits in the box do not reach the condition before SaveState.
        SetCharacters(GetVerificationCondition().Characters.Clone());
        // SetState runs last, so the enabled controls match the IsUsed value just loaded.
        SetState();
    }

    public override void LogChanges(NamedItemCollection builder)
    {
        if (GetIsUsed() != GetVerificationCondition().IsUsed)
        {
            // A change to IsUsed is logged whichever way it goes, including when it is switched
            // off.
            builder.AddItem(GetVerificationCondition(), InspectableProperties.IsUsed, GetVerificationCondition().IsUsed, GetIsUsed());
        }
        if (GetIsUsed())
        {
            if (GetContains() != GetVerificationCondition().Contains)
            {
                builder.AddItem(GetVerificationCondition(), InspectableProperties.Contains, GetVerificationCondition().Contains, GetContains());
            }

            if (!GetCharacters().Equals(GetVerificationCondition().Characters))
            {
                builder.AddItem(GetVerificationCondition(), InspectableProperties.Characters, GetVerificationCondition().Characters, GetCharacters());
            }

            // Base changes are logged only while the condition is used, which matches SaveState.
            base.LogChanges(builder);
        }
    }

    public override void SaveState()
    {
        // IsUsed is always written; Contains, Characters and the base state are written only while
        // it is true.
        GetVerificationCondition().IsUsed = GetIsUsed();
        if (GetIsUsed())
        {
            GetVerificationCondition().Contains = GetContains();
            GetVerificationCondition().Characters = GetCharacters();
            base.SaveState();
        }
    }

    private void SetState()
    {
        // The browse button, the contains box and the characters box are enabled only while the
        // toggle is checked.
        WpfUtil.EnableControls(
            GetIsUsed(),
            BrowseButton,
            ContainsComboBox,
            CharactersBox
        );
    }

    void UsedToggle_Checked(object sender, RoutedEventArgs e)
    {
        SetState();
    }

    void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        EditVerdict();
    }

    public bool GetIsUsed()
    {
        // Value throws InvalidOperationException if the toggle is ever in its indeterminate (null)
        // state.
        return UsedToggle.IsChecked!.Value;
    }

    public void SetIsUsed(bool value)
    {
        UsedToggle.IsChecked = value;
    }

    public VerificationContains GetContains()
    {
        return ContainsComboBox.SelectedEnumValue<VerificationContains>();
    }

    public void SetContains(VerificationContains value)
    {
        ContainsComboBox.Initialize(value);
    }

    public TypifiedText GetCharacters()
    {
        return CharactersBox.TypifiedText;
    }

    public void SetCharacters(TypifiedText value)
    {
        // If Action is null, the box receives null as the input.
        CharactersBox.SetValueWithColumns(value, Action?.FirstInput);
    }

    public bool GetIsHighlighted()
    {
        // Highlighting is represented by the content border's bottom border.
        return HasBottomBorder(ContentBorder);
    }

    public void SetIsHighlighted(bool value)
    {
        SetBottomBorder(ContentBorder, value);
    }
}
