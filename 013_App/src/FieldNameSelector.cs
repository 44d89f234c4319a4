internal sealed partial class FieldNameSelector
    : Morph.Controls.NameSelector.NameSelector
{
    /// <summary>
    /// Sets up the base selector: the field name comes from the command attribute constant, the
    /// Remove text is localized, the height is 300, and pasting is enabled with its dialog title,
    /// add-or-replace options and the ValidatePastedValue callback.
    /// </summary>
    public FieldNameSelector()
    {
        FieldName = ConstantStrings.CommandSetCommandAttributeName;
        RemoveButtonText = Morph.CSContracts.Localization.Localizer.Localize("Remove");
        this.Height = 300;
        
        AllowPaste = true;
        PasteDialogTitle = ConstantStrings.CommandsPasteDialogTitle;
        PasteDialogAddReplaceOptions = ConstantStrings.CommandsPasteAddReplace;
        PastedValueValidationCallback = ValidatePastedValue;
    }
}
