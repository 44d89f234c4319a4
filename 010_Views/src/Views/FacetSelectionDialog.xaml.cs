/*
 * A modal dialog that lets the user pick column names from a supplied list and choose a facet
 * type. SelectNames creates the dialog, hands it the names and shows it; on OK it returns the
 * chosen names and type through out parameters. The name selector and facet combo are filled only
 * when the window has loaded, from the names stored by SetInitialNames.
 */
namespace Views;

using System;
using System.Collections.Generic;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;


internal sealed partial class FacetSelectionDialog : DialogWindowBase {
    
    private System.Collections.Generic.List<string> _columnNameList = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// FacetSelectionDialog Constructor
    /// </summary>
    public FacetSelectionDialog() {
        this.InitializeComponent();
    }
    
    public System.Collections.Generic.List<string> GetInitialNames() {
        return this._columnNameList;
    }
    
    public void SetInitialNames(System.Collections.Generic.List<string> value) {
        // Keeps the caller's list itself, not a copy.
        this._columnNameList = value;
    }
    
    protected override void OnInitialized(global::System.EventArgs e) {
        base.OnInitialized(e);
        // With manual sizing and a resize grip, the user can enlarge the window instead of it
        // always fitting its content.
        this.SizeToContent = System.Windows.SizeToContent.Manual;
        this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }
    
    private void Dialog_Loaded(object sender, System.Windows.RoutedEventArgs e) {
        this.InitializeDialog();
    }
    
    private void InitializeDialog() {
        // Starts with the given names, an empty selection list and the facet combo at the enum's
        // default value.
        this.nameSelector.Initialize(this.GetInitialNames(), new System.Collections.Generic.List<string>(), true);
        this.SetFacetType(default(Morph.CSContracts.FilterFacetType));
    }
    
    private bool ValidateOnOK() {
        return this.nameSelector.Validate(null);
    }
    
    private void OkButton_Click(object sender, global::System.Windows.RoutedEventArgs e) {
        if (!ValidateOnOK())
            return;
        // Setting DialogResult closes the modal window and makes ShowDialog return true; a failed
        // validation leaves the dialog open.
        this.DialogResult = true;
    }
    
    private System.Collections.Generic.List<string> GetSelectedNames() {
        return this.nameSelector.SelectedItems;
    }
    
    private Morph.CSContracts.FilterFacetType GetFacetType() {
        return this.facetComboBox.SelectedEnumValue<Morph.CSContracts.FilterFacetType>();
    }
    
    private void SetFacetType(Morph.CSContracts.FilterFacetType facetType) {
        this.facetComboBox.Initialize<Morph.CSContracts.FilterFacetType>(facetType, null);
    }
    
    public static bool SelectNames(System.Collections.Generic.List<string> columnNameList, out System.Collections.Generic.List<string> selectedItems, out Morph.CSContracts.FilterFacetType filterType, System.Windows.Window owner) {
        // The outputs are set first, so a cancelled dialog still yields an empty list and the
        // default facet type, along with false.
        filterType = default(Morph.CSContracts.FilterFacetType);
        selectedItems = new System.Collections.Generic.List<string>();
        var dialog = new FacetSelectionDialog();
        dialog.SetInitialNames(columnNameList);
        dialog.Owner = owner;
        var DialogResult = dialog.ShowDialog().Value;
        if (DialogResult)
        {
            selectedItems = dialog.GetSelectedNames();
            filterType = dialog.GetFacetType();
        }
        return DialogResult;
    }
}
