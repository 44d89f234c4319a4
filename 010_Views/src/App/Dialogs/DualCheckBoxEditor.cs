/*
 * Edits a catalog item command with two check boxes, supplying the base class's hooks for enabling
 * and checking each one.
 */
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
  internal sealed partial class DualCheckBoxEditor : CatalogItemEditorBase
  
  {
    public DualCheckBoxEditor(CatalogItemCommandBase obj) : base(obj) { InitializeComponent(); }
    #region Methods: Protected
    protected override void SetFirstEnabled(bool flag)
    {
      // Disabling also unchecks the box, so a disabled option never reads as checked; enabling
      // leaves the check state as it was.
      WpfUtil.EnableControls(flag, this.firstCheckBox);
      if (!flag)
        this.SetFirstChecked(false);
    }

    protected override void SetSecondEnabled(bool flag)
    {
      WpfUtil.EnableControls(flag, this.secondCheckBox);
      if (!flag)
        this.SetSecondChecked(false);
    }

    /// <summary>
    /// IsChecked.Value throws if the box holds the null state; the setters here only store true or
    /// false.
    /// </summary>
    protected override bool GetFirstChecked() => this.firstCheckBox.IsChecked.Value;

    protected override void SetFirstChecked(bool flag) => this.firstCheckBox.IsChecked = new bool?(flag);

    protected override bool GetSecondChecked() => this.secondCheckBox.IsChecked.Value;

    protected override void SetSecondChecked(bool flag) => this.secondCheckBox.IsChecked = new bool?(flag);
    #endregion
  }
}
