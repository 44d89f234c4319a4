/*
 * Edits a search condition that holds a parameter name, through a text box whose action button
 * opens a picker of the module's parameter names. BuildContent creates the text box, so it has to
 * run before loading, validating or saving, which all use it. Loading copies the condition's name
 * into the box; saving writes the trimmed text back.
 */
using System.Windows;
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Views;

internal sealed class UsesParameterConditionEditor : SearchConditionRowBase
{
    private ActionTextBox parameterTextBox;

    public UsesParameterConditionEditor(ActionSearchConditionBase condition)
        : base(condition)
    {
    }

    /// <summary>
    /// Returns null when the condition is of another type, and loading and saving use the result
    /// without checking.
    /// </summary>
    public ActionSearchConditionUsesParameter GetUsedParameter()
    {
        return GetCondition() as ActionSearchConditionUsesParameter;
    }

    protected override void BuildContent()
    {
        AddLabel(GetCondition().Name);
        parameterTextBox = ControlFactory.CreateActionTextBox(null, 200, 24, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
        parameterTextBox.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548448657), SelectParameter);
        // The picker button is enabled only when the module has at least one parameter.
        parameterTextBox.SetActionEnabled(!CollectionUtil.IsListNullOrEmpty(Morph.Global.Module.Parameters));
        AddElement(parameterTextBox);
    }

    public override void LoadFromCondition()
    {
        SetParameterName(GetUsedParameter().ParameterName);
    }

    public override bool Validate()
    {
        return parameterTextBox.ValidateInput(ResourceStrings.ResolveString(548528526), false, null, false);
    }

    public override void SaveToCondition()
    {
        GetUsedParameter().ParameterName = GetParameterName();
    }

    private string GetParameterName()
    {
        return parameterTextBox.Text.Trim();
    }

    private void SetParameterName(string name)
    {
        parameterTextBox.Text = name;
    }

    /// <summary>
    /// Shows the parameter names with the current text preselected and returns the picked name;
    /// with no parameters or an unconfirmed dialog it returns an empty string.
    /// </summary>
    private string SelectParameter(string current)
    {
        if (!CollectionUtil.IsEnumerableNullOrEmpty<ParameterBase>(Morph.Global.Module.Parameters))
        {
            object selected = current;
            // The window that contains this row owns the dialog.
            if (ItemPickerDialog.ShowPicker(Morph.Global.Module.Parameters.Names, ref selected, null, ResourceStrings.ResolveString(548448657), Window.GetWindow(this)))
            {
                return selected.ToString();
            }
        }
        return string.Empty;
    }
}
