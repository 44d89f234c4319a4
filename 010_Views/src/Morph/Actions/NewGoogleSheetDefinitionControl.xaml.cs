using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System.Windows.Controls;
using Views;

namespace Morph.Actions;

///<summary>
///UserControl for editing NewGoogleSheetDefinition within ExportGoogleSheetsControls
///</summary>
internal partial class NewGoogleSheetDefinitionControl : UserControl
{
    public NewGoogleSheetDefinitionControl()
    {
        InitializeComponent();

        ctlSheetName.HideListOption();
        // Passing null leaves no option out. SelectedIndex is cast straight to
        // NewGoogleSheetExistsOption, so the option order must follow the enum.
        rsSheetExistsOption.SetEnumOptionsExcept<NewGoogleSheetExistsOption>(null);
    }

    /// <summary>
    /// Gets the instance of the NewGoogleSheetDefinition to be used by this instance
    /// </summary>
    public NewGoogleSheetDefinition NewSheetDefinition { get; set; }

    /// <summary>
    /// Action control
    /// </summary>
    public ExportGoogleSheetsActionControl? ActionControl { get; set; }

    /// <summary>
    /// Shows the properties of the action so that they can be edited.
    /// </summary>
    public void ShowProperties()
    {
        // The control works on a copy, so the definition stays unchanged until Apply.
        // GetPropertyChanges compares against the original.
        SheetName = NewSheetDefinition.SheetName.Clone();
        SheetExistsOption = NewSheetDefinition.SheetExistsOption;
    }

    /// <summary>
    /// Checks which properties have changed and adds the changes to the given propertyChanges instance
    /// Only changed properties are added to the changes.
    /// </summary>
    /// <param name="propertyChanges">The instance that keeps track of the property changes</param>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // A change is recorded only when the edited text is not equal to the definition's.
        if (!SheetName.Equals(NewSheetDefinition.SheetName))
            propertyChanges.AddItem(NewSheetDefinition, nameof(NewSheetDefinition.SheetName),
                NewSheetDefinition.SheetName, SheetName);

        if (SheetExistsOption != NewSheetDefinition.SheetExistsOption)
            propertyChanges.AddItem(NewSheetDefinition, nameof(NewSheetDefinition.SheetExistsOption),
                NewSheetDefinition.SheetExistsOption, SheetExistsOption);
    }

    /// <summary>
    /// Applies the changes on the action that the user has applied for the action properties
    /// in this control.
    /// </summary>
    public void Apply()
    {
        NewSheetDefinition.SheetName = SheetName;
        NewSheetDefinition.SheetExistsOption = SheetExistsOption;
    }

    /// <summary>
    /// Column suggestions come from the action's first input. Null is passed when ActionControl or
    /// its action is not set, so ActionControl should be set before ShowProperties.
    /// </summary>
    private TypifiedText SheetName { get => ctlSheetName.TypifiedText!; set => ctlSheetName.SetValueWithColumns(value, ActionControl?.Action?.FirstInput); }
    private NewGoogleSheetExistsOption SheetExistsOption { get => (NewGoogleSheetExistsOption)rsSheetExistsOption.SelectedIndex; set => rsSheetExistsOption.SelectedIndex = (int)value; }
}
