/*
 * Edits a text-generation action's template in a WPF text box, lists a changed template as a
 * change with its old and new values, and writes it back on Apply; the text box alone holds the
 * edited value.
 */
using System.Windows.Controls;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class GenerateTextActionControl : ActionEditorBase
{
  public GenerateTextActionControl()
  {
    InitializeComponent();
  }

  public CSContracts.Actions.GenerateTextAction CastedAction
    => (CSContracts.Actions.GenerateTextAction) Action;

  public override void ShowPropertiesOverride()
  {
    TextTemplate = CastedAction.TextTemplate;

    SetAvailabilityOfControls();
  }

  public override void SetInitialFocus()
  {
    ctlTemplate.Focus();
  }

  public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
  {
    // Only a differing template is recorded, the stored value before the edited one.
    if (TextTemplate != CastedAction.TextTemplate)
      propertyChanges.AddItem(nameof(TextTemplate), CastedAction.TextTemplate, TextTemplate);
  }

  public override void Apply()
  {
    CastedAction.TextTemplate = TextTemplate;
  }

  private void SetAvailabilityOfControls()
  {
    // The prevalidation label shows only when the first input is not calculated; the container is
    // then resized to fit.
    WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);

    Container.Resize();
  }

  private string TextTemplate
  {
    get => ctlTemplate.Text;
    set => ctlTemplate.Text = value;
  }
}
