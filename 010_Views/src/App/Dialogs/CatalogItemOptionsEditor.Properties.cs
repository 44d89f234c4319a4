/*
 * Maps the base editor's primary and secondary flags onto two checkboxes, reading and writing
 * their IsChecked state directly.
 */
namespace App.Dialogs
{
  internal sealed partial class
    CatalogItemOptionsEditor
  {
    protected override bool
      GetPrimaryChecked()
    {
      // IsChecked is a nullable bool, so .Value needs the box to hold true or false rather than
      // null.
      return u_checkBoxPrimary.IsChecked.Value;
    }

    protected override void
      SetPrimaryChecked(
      bool value)
    {
      u_checkBoxPrimary.IsChecked = value;
    }

    protected override bool
      GetSecondaryChecked()
    {
      return u_checkBoxValidateExistsFolderCollectionAsSet.IsChecked.Value;
    }

    protected override void
      SetSecondaryChecked(
      bool value)
    {
      u_checkBoxValidateExistsFolderCollectionAsSet.IsChecked = value;
    }
  }
}
