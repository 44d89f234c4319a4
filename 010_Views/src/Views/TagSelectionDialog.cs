using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common;
using Morph.Controls.NameSelector;

namespace Views {
/// <summary>
/// Dialog for selecting a subset of known tags
/// </summary>
internal sealed partial class TagSelectionDialog : DialogWindowBase {
public TagSelectionDialog() {
InitializeComponent();
}

private List<FilterColumn> tags = new List<FilterColumn>();
public List<FilterColumn> GetTags() {
return tags;
}

public void SetTags(List<FilterColumn> value) {
tags = value;
}

/// <inheritdoc />
protected override void OnInitialized(EventArgs e) {
base.OnInitialized(e);
// Manual sizing overrides the base so the resize grip can enlarge the selector; with SizeToContent
// the window would keep snapping back to its content size.
SizeToContent = SizeToContent.Manual;
ResizeMode = ResizeMode.CanResizeWithGrip;
}

private void OnDialogLoaded(object sender, System.Windows.RoutedEventArgs e) {
// Initialize the name selector with tags
InitializeSelector();
}

private void InitializeSelector() {
// Each tag becomes a (display name, tag) pair, so the selector shows names but hands back the
// FilterColumn objects. Nothing starts preselected, since the second list is empty.
TagSelector.InitializeWithTags(GetTags().Select(b => new Tuple<string, object>(b.DisplayName, b)), Array.Empty<Tuple<string, object>>(), true);
}

private bool ValidateSelection() {
return TagSelector.Validate(null);
}

private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
// Validate the list before saving
if (!ValidateSelection()) {
    return;
}
DialogResult = true;
}

private List<FilterColumn> GetSelectedTags() {
// Get the selected items from the name selector
return TagSelector.SelectedTags.Cast<FilterColumn>().ToList();
}

/// <summary>
/// Shows the tag selection dialog for the given tags. Returns the chosen tags in 'selected'.
/// </summary>
public static bool TrySelectTags(List<FilterColumn> values, out List<FilterColumn> selected, System.Windows.Window owner) {
// Starts as an empty list so callers get a non-null result on cancel.
selected = new List<FilterColumn>();
var dialog = new TagSelectionDialog();
dialog.SetTags(values);
dialog.Owner = owner;
// ShowDialog on a window never returns null once it closes, so reading Value here does not throw.
bool ok = dialog.ShowDialog().Value;
if (ok) {
    selected = dialog.GetSelectedTags();
}
return ok;
}
}
}
