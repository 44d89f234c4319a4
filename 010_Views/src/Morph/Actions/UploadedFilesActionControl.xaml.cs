/*
 * Builds the control's XAML content and exposes the Action member as an InputAction, with empty
 * property-change hooks.
 */
using Morph.CSContracts.Actions;

namespace Morph.Actions;

/// <summary>
///     Interaction logic for UploadedFilesActionControl.xaml
/// </summary>
internal partial class UploadedFilesActionControl
{
    public UploadedFilesActionControl()
    {
        InitializeComponent();
    }


    /// <summary>
    /// Casting through object lets this compile; a non-InputAction value throws
    /// InvalidCastException at run time.
    /// </summary>
    public InputAction CastedAction => (InputAction) (object) Action;

    protected override void SubscribePropertyChanged()
    {
    }

    protected override void UnsubscribePropertyChanged()
    {
    }
}
