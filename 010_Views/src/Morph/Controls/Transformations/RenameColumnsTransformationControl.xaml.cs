/*
 * Edits a list of old-name/new-name column pairs that is bound directly as the items control's
 * source. Names is that bound collection, so add, remove and reorder change it in place, and a
 * context refresh redraws the rows. ShowPropertiesOverride binds a clone, which leaves the action
 * unchanged until Apply. Each time row containers are generated, every row's old-name combo box is
 * filled. Add and remove events re-evaluate which buttons are enabled. Validate checks each pair
 * in turn, then checks the pairs as a group, and with a calculated input it simulates the rename
 * to compare the resulting column names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations {
  //------------------------------------------------------------------------
  internal partial class RenameColumnsTransformationControl : ActionEditorBase {
    //------------------------------
    public RenameColumnsTransformationControl() {
      InitializeComponent();
      // Controls inside a row exist only after their containers are generated, so those rows are
      // filled in from this event rather than after binding.
      ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
      ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
    }
    //------------------------------
    public RenameColumnsTransformation CastedTransformation {
      get { return (RenameColumnsTransformation)GetAction(); }
    }
    public override void ShowPropertiesOverride() {
      WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, lblPrevalidation);
      // Cloning means edits touch only the copy, and GetPropertyChangesOverride can compare the
      // copy against the action's original list.
      Names = CastedTransformation.Names.Clone();
      SetAvailabilityOfControls();
    }
    public override void SetInitialFocus() {
      if (!CollectionUtil.IsListNullOrEmpty(Names)) SelectItemByIndex(ctlItems, 0, "cboOldName");
      else btnAdd.Focus();
    }
    public override void Apply() {
      // The edited collection itself becomes the action's list, and each new name is then trimmed
      // in place.
      CastedTransformation.Names = Names;
      // Finally trim all new-names
      foreach (var np in CastedTransformation.Names) np.Name2 = np.Name2.Trim();
    }
    public override bool Validate() {
      if (CollectionUtil.IsListNullOrEmpty(Names)) {
        btnAdd.Focus();
        MessageService.ShowError("MorphExtensions.TransformationControls.RenameColumns.SpecifyNamesPairs", null);
        return false;
      }
      // For each pair, the checks run in this order: missing old name, missing new name, bad name
      // format, new name equal to old. The first failure selects that row's control and stops
      // validation.
      foreach (var namePair in Names) {
        if (string.IsNullOrWhiteSpace(namePair.Name1)) {
          SelectItemByValue(ctlItems, namePair, "cboOldName");
          MessageService.ShowError("MorphExtensions.General.MissingOldName", null);
          return false;
        }
        if (string.IsNullOrWhiteSpace(namePair.Name2)) {
          SelectItemByValue(ctlItems, namePair, "txtNewName");
          MessageService.ShowError("MorphExtensions.General.MissingNewName", null);
          return false;
        }
        if (!ValidationUtil.IsValidColumnName(namePair.Name2)) {
          SelectItemByValue(ctlItems, namePair, "txtNewName");
          MessageService.ShowError("MorphExtensions.General.BadColumnNameFormat", null);
          return false;
        }
        // string.Compare without options is case-sensitive, so renaming "Id" to "ID" passes this
        // check.
        if (string.Compare(namePair.Name2, namePair.Name1) == 0) {
          SelectItemByValue(ctlItems, namePair, "txtNewName");
          MessageService.ShowError("MorphExtensions.TransformationControls.RenameColumns.NewNameSameAsOld", null);
          return false;
        }
      }
      // Each ValidateAll call receives a locator that maps a failing name back to the control of
      // the row holding it.
      if (!ValidationHelper.ValidateAll(Names.Select(e => e.Name1),
          GetFirstOldNameComboBox, "MorphExtensions.General.OldColumnDoesNotExist",
          null)) return false;
      if (!ValidationHelper.ValidateAll(Names.Select(e => e.Name2), GetFirstNewNameTextBox,
          "MorphExtensions.General.NewColumnAlreadyExists", null)) return false;
      if (CastedTransformation.IsFirstInputCalculated) {
        // Maps every input field to itself and then overwrites the renamed ones. For example,
        // fields A, B, C with the pair A→B give the values B, B, C, and these trimmed values are
        // passed to the next check.
        var newDsColNames = ((ActionBase)CastedTransformation).FirstInput.Dataset.FieldNames.ToDictionary(e => e, e => e);
        foreach (var namePair in Names) newDsColNames[namePair.Name1] = namePair.Name2;
        if (!ValidationHelper.ValidateAll(newDsColNames.Select(e => e.Value.Trim()), GetFirstNewNameTextBox,
            "MorphExtensions.General.DuplicateNewColumnNames", null)) return false;
      }
      return true;
    }
    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
      // Names is null until an items source has been bound.
      if (Names == null) return;
      // The comparison follows order, so a reorder alone counts as a change.
      if (!Names.SequenceEqual(CastedTransformation.Names, new NamePairComparer()))
        propertyChanges.AddChange(() => CastedTransformation.Names, CastedTransformation.Names, Names);
    }
    //------------------------------
    private void SetAvailabilityOfControls() {
      // Add needs a calculated input and fewer pairs than fields; with 3 fields and 3 pairs it is
      // disabled. Reorder needs at least two pairs.
      btnAdd.IsEnabled = CastedTransformation.IsFirstInputCalculated && ctlItems.Items.Count < CastedTransformation.FirstInput.Dataset.Fields.Count();
      btnReorder.IsEnabled = ctlItems.Items.Count > 1;
    }
    //------------------------------
    private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e) {
      // Make sure the insides of the items have been filled
      if (ctlItems.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) {
        // Runs on every generation pass and re-initialises each old-name combo box with the row's
        // current value; new names become read-only without a calculated input.
        foreach (NamePair ip in ctlItems.Items) {
          // Old name
          WpfUtil.FindItemControl<MissableComboBox>(ctlItems, ip, "cboOldName").Initialize(GetInputValues(ip.Name1),
            ip.Name1);
          // New name
          if (!CastedTransformation.IsFirstInputCalculated)
            WpfUtil.FindItemControl<TextBox>(ctlItems, ip, "txtNewName").IsReadOnly = true;
        }
      }
    }
    //------------------------------
    private void ctlItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      // Only add and remove change the count. The reset caused by rebinding Names is ignored here,
      // which is why ShowPropertiesOverride calls SetAvailabilityOfControls itself.
      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
        SetAvailabilityOfControls();
    }
    //------------------------------
    private void btnAdd_Click(object sender, RoutedEventArgs e) {
      // The new pair starts with default names and shows as a blank row after the refresh.
      Names.Add(new NamePair());
      GetContext().Refresh();
    }
    private void btnRemove_Click(object sender, RoutedEventArgs e) {
      var si = (ImageButton)sender;
      // Each row's remove button carries its pair in Tag.
      Names.Remove((NamePair)si.Tag);
      GetContext().Refresh();
    }
    //------------------------------
    private void btnReorder_Click(object sender, RoutedEventArgs e) {
      ReorderDialog<NamePair>.ShowReorderDialog(Names, "MorphExtensions.General.ReorderColumns", null, ResourceStrings.Lookup(1419645737), null);
    }
    //------------------------------
    private void cboOldName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      OnChildChanged(EventArgs.Empty);
    }
    private void txtNewName_TextChanged(object sender, TextChangedEventArgs e) {
      OnChildChanged(EventArgs.Empty);
    }
    //------------------------------
    private Control GetFirstOldNameComboBox(string oldName) {
      // Returns the first pair whose old name matches; First throws if none matches.
      var newPair = Names.First(e => e.Name1 == oldName);
      return WpfUtil.FindItemControl<MissableComboBox>(ctlItems, newPair, "cboOldName", false);
    }
    private Control GetFirstNewNameTextBox(string newName) {
      // Trims before comparing because the duplicate check passes trimmed names.
      var newPair = Names.First(e => string.Compare(e.Name2.Trim(), newName) == 0);
      return WpfUtil.FindItemControl<TextBox>(ctlItems, newPair, "txtNewName", false);
    }
    //------------------------------
    public NamePairCollection Names {
      get { return (NamePairCollection)ctlItems.ItemsSource; }
      set {
        // Clearing first forces a rebind and container regeneration even when the same collection
        // instance is assigned again.
        ctlItems.ItemsSource = null;
        ctlItems.ItemsSource = value;
      }
    }
  }
}
