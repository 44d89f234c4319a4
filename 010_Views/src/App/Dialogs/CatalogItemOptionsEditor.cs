/*
 * Editor for a catalog item command that enables or disables its two option checkboxes; disabling
 * either one also clears it, so a greyed-out box is never left checked.
 */
namespace App.Dialogs
{
  using Morph.CSContracts.Catalog.Commands;
  using Morph.CSContracts.Util;

  internal sealed partial class
    CatalogItemOptionsEditor
    : CatalogItemEditorBase
  {
    public
      CatalogItemOptionsEditor(
      CatalogItemCommandBase cmd)
      :
      base(
      cmd)
    {
      InitializeComponent();
    }

    protected override void
      SetPrimaryEnabled(
      bool value)
    {
      WpfUtil.EnableControls(
        value,
        u_checkBoxPrimary);

      // Clearing goes through SetPrimaryChecked, so GetPrimaryChecked reads false while the box is
      // disabled.
      if (!value)
      {
        SetPrimaryChecked(
          false);
      }
    }

    protected override void
      SetSecondaryEnabled(
      bool value)
    {
      WpfUtil.EnableControls(
        value,
        u_checkBoxValidateExistsFolderCollectionAsSet);

      if (!value)
      {
        SetSecondaryChecked(
          false);
      }
    }
  }
}
