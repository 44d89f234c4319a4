/*
 * A WPF editor that shows a boolean parameter as one bold check box. Setting Parameter copies the
 * check-box parameter's display name into the box's caption and its value into the Value setter.
 * Value turns the box's checked state into one of two fixed texts and reads any text back through
 * CheckBoxParameter.SafeGetBooleanValue.
 */
using System.Windows;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts.Parameters;

internal sealed partial class CheckBoxParameterEditor : ParameterEditorBase
{
    private readonly DragCheckBox checkBox;

    public CheckBoxParameterEditor()
    {
        // The same handler is passed for both state changes, so checking and unchecking are
        // handled alike.
        checkBox = ControlFactory.CreateCheckBox(null, false, new Thickness(0d, 5d, 0d, 5d), null,
            HorizontalAlignment.Left, VerticalAlignment.Center, OnCheckedChanged, OnCheckedChanged);
        checkBox.FontWeight = FontWeights.Bold;
        SetEditorContent(false, checkBox);
    }

    public override ParameterBase Parameter
    {
        get { return base.Parameter; }
        set
        {
            base.Parameter = value;
            // Only a parameter for which GetCheckBoxParameter returns non-null fills the caption
            // and state; for any other parameter the box keeps its current caption and checked
            // state.
            if (GetCheckBoxParameter() != null)
            {
                checkBox.Content = GetCheckBoxParameter().DisplayName;
                Value = GetCheckBoxParameter().Value;
            }
        }
    }

    public override string Value
    {
        get
        {
            // The two returned texts differ only by the checked state.
            if (!checkBox.IsChecked.Value)
            {
                return StringTable.Get(-1182760681);
            }
            return StringTable.Get(-1182760605);
        }
        set
        {
            // Text that SafeGetBooleanValue cannot read as a boolean (a null result) leaves the
            // box unchecked.
            checkBox.IsChecked = CheckBoxParameter.SafeGetBooleanValue(value) ?? false;
        }
    }

    public override bool IsReadOnly
    {
        get { return base.IsReadOnly; }
        set
        {
            base.IsReadOnly = value;
            checkBox.IsEnabled = !value;
            // Read-only mode disables the box, and the same resource brush is assigned whether
            // value is true or false.
            checkBox.Foreground = (Brush)FindResource(StringTable.Get(-1182742709));
        }
    }
}
