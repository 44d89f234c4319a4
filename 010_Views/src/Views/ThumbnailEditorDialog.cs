/*
 * Edits a thumbnail: the caller sets Thumbnail before showing the dialog, Loaded copies its colour
 * tag and contents into the colour selector and grid, and OK replaces Thumbnail with one built
 * from the grid. Items enter the grid from category tabs by activation or drag, and leave by the
 * Delete key or by dragging them onto a remove target shown only while a grid item is being
 * dragged. Colour changes recolour the grid and save custom colours to the settings; window
 * placement is stored on closing.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Thumbnails;

namespace Views {
internal sealed partial class ThumbnailEditorDialog:
DialogWindow {
public ThumbnailEditorDialog() {
this.InitializeComponent();

// Thumbnail is read here rather than in the constructor because EditThumbnail assigns it after
// construction.
this.Loaded += (e, v) => {
WpfUtil.RemoveWindowMinimizeButton(this);

this.LoadStyles<Button>(StringTable.Lookup(1419669679), Array.Empty<string>());

this.ColorSelector.SetSelectedColor(this.Thumbnail.ColorTag);
this.ThumbnailGrid.LoadThumbnail(this.Thumbnail);
};

this.ColorSelector.SetCustomColors(AppServices.GetCustomColors());
}


private Thumbnail thumbnail = null;
public Thumbnail Thumbnail {
get {
return this.thumbnail;
}
set {
this.thumbnail = value;
}
}

protected override void OnInitialized(EventArgs e) {
base.OnInitialized(e);

this.ResizeMode = ResizeMode.CanResizeWithGrip;
this.SizeToContent = SizeToContent.Manual;
} // OnInitialized


protected override void OnClosing(CancelEventArgs e) {
this.StorePlacement();

base.OnClosing(e);
}

protected override void OnPreviewKeyDown(KeyEventArgs e) {
// Delete removes the item in the selected slot and is marked handled; with no selection the key
// passes on.
if (e.Key == Key.Delete &&
this.ThumbnailGrid.GetSelectedSlot() != null) {

this.ThumbnailGrid.TryRemoveItem(this.ThumbnailGrid.GetSelectedSlot().GetItem());
e.Handled = true;
}
base.OnPreviewKeyDown(e);
}

void OnCategoryItemActivated(object e, ValueChangedEventArgs v) {
// The grid may refuse the new item, in which case an error is shown.
if (!this.ThumbnailGrid.TryAddItem(new ThumbnailItem(v.Value)))
MessageBoxUtil.ErrorMessageBox(StringTable.Lookup(1419709064), null, null);
}

void OnGridBorderMouseDown(object e, MouseButtonEventArgs v) {
this.ThumbnailGrid.SelectSlot(null);
}

void OnColorChanged (object e, EventArgs v) {
this.ThumbnailGrid.SelectSlot(null);
this.ThumbnailGrid.SetBackgroundColor(GetColor());

AppServices.GetSettings().
CustomColors.CopyFrom(this.ColorSelector.GetCustomColors());
}

void OnFilterUnchecked(object e, RoutedEventArgs v) {
this.CategoryTabs.ResetTabs();
}

void OnFilterChecked(object e, RoutedEventArgs v) {
this.CategoryTabs.RefreshTabs();
}

/// <summary>
/// Effects starts at None so a rejected drag shows no drop cursor; Move is allowed only when the
/// data holds a ThumbnailItem that can be read back.
/// </summary>
bool AcceptsThumbnailDrop(object e, DragEventArgs v) {
v.Effects = DragDropEffects.None;

if (!v.Data.GetDataPresent(typeof(ThumbnailItem)))
return false;
var ti = WpfHelpers.TryParseParseObject<ThumbnailItem>(v.Data);
if (ti == null)
return false;

v.Effects = DragDropEffects.Move;
return true;
}

void OnOkClick(object e, RoutedEventArgs v) {
this.Thumbnail = this.ThumbnailGrid.CreateThumbnail();
this.DialogResult = true;
}

Color GetColor() {
return this.ColorSelector.GetSelectedColor();
}

void SetColor(Color e) {
this.ColorSelector.SetSelectedColor(e);
}

void OnCategoryItemDragStarted(object e, ValueChangedEventArgs v) {
var ti = new ThumbnailItem(v.Value);
this.ThumbnailGrid.HighlightSlots(ti);

var d = new DataObject(typeof(ThumbnailItem), ti);
// DoDragDrop blocks until the drag ends, so slot highlights are cleared only after the drop or
// cancel.
DragDrop.DoDragDrop((DependencyObject)e, d, DragDropEffects.Move);

this.ThumbnailGrid.ClearHighlights();
}

void OnRemoveTargetDragEnter(object e, DragEventArgs v) {
if (this.AcceptsThumbnailDrop(e, v))
this.RemoveDropTarget.SetActive(true);
}

void OnRemoveTargetDragLeave(object e, DragEventArgs v) {
this.RemoveDropTarget.SetActive(false);
}

void OnRemoveTargetDragOver(object e, DragEventArgs v) {
// Re-checking on every DragOver keeps Effects current while the pointer moves over the target.
this.AcceptsThumbnailDrop(e, v);

v.Handled = true;
}

void OnRemoveTargetDrop(object e, DragEventArgs v) {
var ti = WpfHelpers.TryParseParseObject<ThumbnailItem>(v.Data);

if (ti != null) {
this.ThumbnailGrid.TryRemoveItem(ti);
}

// The target is deactivated whether or not the dropped data could be read.
this.RemoveDropTarget.SetActive(false);

v.Handled = true;
}

void OnGridItemDragStarted(
object e, ObjectEventArgs<ThumbnailItem> v) {

WpfUtil.SetVisibility(true, this.RemoveDropTarget);

this.ThumbnailGrid.HighlightSlots(v.Object);

var d = new DataObject(typeof(ThumbnailItem), v.Object);
DragDrop.DoDragDrop((DependencyObject)e, d, DragDropEffects.Move);

// The remote target hides again once the drag finishes, however it ended.
WpfUtil.SetVisibility(false, this.RemoveDropTarget);
this.ThumbnailGrid.ClearHighlights();
}

void RestorePlacement() {
WindowPlacement.RestoreLocationAndSize(
this, AppServices.GetSettings().ThumbnailEditorDialogLocationAndSize, false);
}

void StorePlacement() {
WindowPlacement.StoreLocationAndSize(
this, AppServices.GetSettings().ThumbnailEditorDialogLocationAndSize);
}

/// <summary>
/// Returns the edited thumbnail on OK, or null when the dialog is closed any other way.
/// </summary>
public static Thumbnail
EditThumbnail(Thumbnail thm) {

var tb = new ThumbnailEditorDialog();
tb.Thumbnail = thm;

if (tb.ShowDialog() == true)
return tb.Thumbnail;

else
return null;
}
}}
