using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;

namespace Views;


/// <summary>
/// Interaction logic for VerificationConditionControl.xaml
/// </summary>
internal sealed partial class VerificationConditionControl
{


    /// <summary>
    /// Initializes a new instance of the <see cref="VerificationConditionControl"/> class.
    /// </summary>
    public VerificationConditionControl()
    {
        InitializeComponent();
        // The list option is hidden so the condition text can only be typed or picked, not chosen
        // from a list.
        ConditionTextBox.HideListOption();
    }

    /// <summary>
    /// Gets the condition.
    /// </summary>
    public new VerificationConditionText GetCondition()
    {
        return (VerificationConditionText)base.GetCondition();
    }

    /// <summary>
    /// Shows the specification of the condition in the GUI elements.
    /// </summary>
    protected override void LoadState()
    {
        // The base state loads first, because GetCondition and Action come from it.
        base.LoadState();

        // Visuals
        ConditionText.Text = GetCondition().DisplayText;
        SetIsUsed(GetCondition().IsUsed);
        // A clone is edited, so the stored text stays unchanged until SaveState and LogChanges can
        // compare the two.
        Text = GetCondition().Text.Clone();
        // Runs after SetIsUsed so the inputs match the loaded flag, even if the toggle raised no
        // Checked or Unchecked event.
        UpdateEnabledState();
    }

    /// <summary>
    /// Collects changes into the change list.
    /// </summary>
    /// <param name="changes">The change list.</param>
    public override void LogChanges(NamedItemCollection changes)
    {
        // CheckBox changes
        if (GetIsUsed() != GetCondition().IsUsed)
        {
            changes.AddItem(GetCondition(), ResourceStrings.ResolveString(548660214), GetCondition().IsUsed, GetIsUsed());
        }

        // Changes that are dependent of the Selected flag : only relevant if it is selected now.
        if (GetIsUsed())
        {
            // Text and base changes are logged only while the condition is used; edits made while
            // it is off are not recorded.
            if (!Text.Equals(GetCondition().Text))
            {
                changes.AddItem(GetCondition(), ResourceStrings.ResolveString(548639935), GetCondition().Text, Text);
            }

            // Call the base method
            base.LogChanges(changes);
        }
    }

    /// <summary>
    /// Applies the specification from this instance's GUI elements to the condition.
    /// </summary>
    public override void SaveState()
    {
        // The flag is always written, but the text and base state are saved only while the
        // condition is used, so switching it off keeps the previous text.
        GetCondition().IsUsed = GetIsUsed();
        if (GetIsUsed())
        {
            GetCondition().Text = Text;
            base.SaveState();
        }
    }

    /// <summary>
    /// Updates the user input points.
    /// </summary>
    void UpdateEnabledState()
    {
        WpfUtil.EnableControls(GetIsUsed(), BrowseButton, ConditionTextBox);
    }

    // ---------------------------
    // Event handling
    // ---------------------------

    /// <summary>
    /// Invoked when [selected changed].
    /// </summary>
    void OnSelectedChanged(object sender, RoutedEventArgs e)
    {
        UpdateEnabledState();
    }

    /// <summary>
    /// Invoked when the condition text is double-clicked.
    /// </summary>
    void OnDoubleClickedTypeSelector(object sender, MouseButtonEventArgs e)
    {
        // IsChecked is nullable; toggling keeps it true or false as long as it was never null.
        EnabledToggle.IsChecked = !EnabledToggle.IsChecked;
    }

    /// <summary>
    /// Gets a value indicating whether the condition is used.
    /// </summary>
    public bool GetIsUsed()
    {
        // Throws if the toggle is ever in the indeterminate (null) state.
        return EnabledToggle.IsChecked.Value;
    }

    /// <summary>
    /// Sets a value indicating whether the condition is used.
    /// </summary>
    public void SetIsUsed(bool value)
    {
        EnabledToggle.IsChecked = value;
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    public TypifiedText Text
    {
        get => ConditionTextBox.TypifiedText;
        // Action may be null, in which case no input columns are given for the text.
        set => ConditionTextBox.SetValueWithColumns(value, Action?.FirstInput);
    }

    /// <summary>
    /// Gets the border flag.
    /// </summary>
    public bool GetBorderFlag()
    {
        return HasBottomBorder(ConditionBorder);
    }

    /// <summary>
    /// Sets the border flag.
    /// </summary>
    public void SetBorderFlag(bool value)
    {
        SetBottomBorder(ConditionBorder, value);
    }

    /// <summary>
    /// Opens the verdict editor.
    /// </summary>
    void OnOpenParameterValue(object sender, RoutedEventArgs e)
    {
        EditVerdict();
    }
}
