/*
 * Edits a remove-empty-rows action through a mode selector, three check boxes for the row ranges
 * to remove, and a list of columns to ignore. ShowPropertiesOverride copies the action's values
 * into these controls. GetPropertyChangesOverride records a change for each value that now
 * differs, and Apply writes all values back to the action. Validate rejects the form when no row
 * range is chosen. When the first input has not been calculated, the column list has no field
 * names to offer, so it runs in limited mode and a prevalidation label is shown.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations {
  //------------------------------------------------------------------------
  internal partial class RemoveEmptyRowsActionControl : ActionEditorBase {
    //------------------------------
    public RemoveEmptyRowsActionControl() {
      InitializeComponent();
      // The Mode property casts SelectedIndex straight to the enum, so the items loaded here must
      // sit in the same order as the enum's numeric values.
      rsMode.LoadEnumItems<RemoveEmptyRowsMode>();
    }
    //------------------------------
    public RemoveEmptyRowsAction CastedAction {
      get { return (RemoveEmptyRowsAction)Action; }
    }
    public override void ShowPropertiesOverride() {
      Mode = CastedAction.Mode;
      RemoveTop = CastedAction.RemoveTop;
      RemoveBetweenFirstAndLastNonEmpty = CastedAction.RemoveBetweenFirstAndLastNonEmpty;
      RemoveBottom = CastedAction.RemoveBottom;
      // Without a calculated input there are no field names, so null is passed and only the
      // already stored ignore-column names can be shown.
      if (!CastedAction.IsFirstInputCalculated) {
        WpfUtil.SetVisibility(true, lblPrevalidation);
        ctlIgnoreColumnNames.LimitedMode = true;
        ctlIgnoreColumnNames.Initialize(null, CastedAction.IgnoreColumnNames, true);
      } else {
        WpfUtil.SetVisibility(false, lblPrevalidation);
        ctlIgnoreColumnNames.LimitedMode = false;
        ctlIgnoreColumnNames.Initialize(CastedAction.FirstInput.Dataset.FieldNames, CastedAction.IgnoreColumnNames, true);
      }
    }
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
      if (Mode != CastedAction.Mode) propertyChanges.AddChange(() => CastedAction.Mode, CastedAction.Mode, Mode);
      if (RemoveTop != CastedAction.RemoveTop) propertyChanges.AddChange(() => CastedAction.RemoveTop, CastedAction.RemoveTop, RemoveTop);
      if (RemoveBetweenFirstAndLastNonEmpty != CastedAction.RemoveBetweenFirstAndLastNonEmpty) propertyChanges.AddChange(() => CastedAction.RemoveBetweenFirstAndLastNonEmpty, CastedAction.RemoveBetweenFirstAndLastNonEmpty, RemoveBetweenFirstAndLastNonEmpty);
      if (RemoveBottom != CastedAction.RemoveBottom) propertyChanges.AddChange(() => CastedAction.RemoveBottom, CastedAction.RemoveBottom, RemoveBottom);
      // This is a set comparison, so order is ignored: stored {A, B} against edited {B, A} records
      // no change.
      if (!CollectionUtil.AreSetsEqual(CastedAction.IgnoreColumnNames, IgnoreColumnNames)) propertyChanges.AddChange(() => CastedAction.IgnoreColumnNames, CastedAction.IgnoreColumnNames, IgnoreColumnNames);
    }
    public override void Apply() {
      CastedAction.Mode = Mode;
      CastedAction.RemoveTop = RemoveTop;
      CastedAction.RemoveBetweenFirstAndLastNonEmpty = RemoveBetweenFirstAndLastNonEmpty;
      CastedAction.RemoveBottom = RemoveBottom;
      CastedAction.IgnoreColumnNames = IgnoreColumnNames;
    }
    public override bool Validate() {
      // At least one of the three ranges must be checked, or the action would remove nothing;
      // focus moves to the first check box.
      if (!RemoveTop && !RemoveBetweenFirstAndLastNonEmpty && !RemoveBottom) {
        chkRemoveTop.Focus();
        MessageService.ShowError("MorphExtensions.TransformationControls.RemoveEmptyRows.SpecifyRows", null);
        return false;
      }
      return true;
    }
    //------------------------------
    private RemoveEmptyRowsMode Mode {
      get { return (RemoveEmptyRowsMode)rsMode.SelectedIndex; }
      set { rsMode.SelectedIndex = (int)value; }
    }
    private bool RemoveTop {
      get { return chkRemoveTop.IsChecked.Value; }
      set { chkRemoveTop.IsChecked = value; }
    }
    private bool RemoveBetweenFirstAndLastNonEmpty {
      get { return chkRemoveBetweenFirstAndLastNonEmpty.IsChecked.Value; }
      set { chkRemoveBetweenFirstAndLastNonEmpty.IsChecked = value; }
    }
    private bool RemoveBottom {
      get { return chkRemoveBottom.IsChecked.Value; }
      set { chkRemoveBottom.IsChecked = value; }
    }
    private StringCollection IgnoreColumnNames {
      // A new collection is built from the selection on every read, so Apply stores a separate
      // collection rather than the control's own item list.
      get { return new StringCollection(ctlIgnoreColumnNames.SelectedItems); }
    }
  }
}
