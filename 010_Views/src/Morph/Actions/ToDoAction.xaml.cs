using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class ToDoActionControl
{
  public ToDoActionControl()
  {
    InitializeComponent();
    // SetAvailabilityOfControls sizes row columns only when the generator status is
    // ContainersGenerated, so this event gives it a second pass once the rows exist.
    ctlColumns.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
    ((System.Collections.Specialized.INotifyCollectionChanged)ctlColumns.Items).CollectionChanged += ctlColumns_CollectionChanged;
  }

  public ToDoAction CastedAction => (ToDoAction)Action;

  public override void ShowPropertiesOverride()
  {
    Text = CastedAction.Text;
    UseDueDate = CastedAction.UseDueDate;
    DueDate = CastedAction.DueDate;
    UseAssignTo = CastedAction.UseAssignTo;
    AssignTo = CastedAction.AssignTo;
    DummyValuesEnabled = CastedAction.DummyValuesEnabled;
    // create a clone of columns
    Columns = CastedAction.Columns.Clone();
    // Runs after every value is loaded, so visibility and widths follow the loaded flags.
    SetAvailabilityOfControls();
  }

  public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
  {
    if (Text != CastedAction.Text)
      propertyChanges.AddItem(nameof(ToDoAction.Text), CastedAction.Text, Text);

    if (UseDueDate != CastedAction.UseDueDate)
      propertyChanges.AddItem(nameof(ToDoAction.UseDueDate), CastedAction.UseDueDate, UseDueDate);

    if (!Equals(DueDate, CastedAction.DueDate))
      propertyChanges.AddItem(nameof(ToDoAction.DueDate), CastedAction.DueDate, DueDate);

    if (UseAssignTo != CastedAction.UseAssignTo)
      propertyChanges.AddItem(nameof(ToDoAction.UseAssignTo), CastedAction.UseAssignTo, UseAssignTo);

    if (!Equals(AssignTo, CastedAction.AssignTo))
      propertyChanges.AddItem(nameof(ToDoAction.AssignTo), CastedAction.AssignTo, AssignTo);

    if (DummyValuesEnabled != CastedAction.DummyValuesEnabled)
      propertyChanges.AddItem(nameof(ToDoAction.DummyValuesEnabled), CastedAction.DummyValuesEnabled, DummyValuesEnabled);

    // SequenceEqual is order-sensitive, so a reorder of the clone counts as a change, as does a
    // different count.
    if (!Columns.SequenceEqual(CastedAction.Columns, new NamePairComparer()))
      propertyChanges.AddItem(nameof(ToDoAction.Columns), CastedAction.Columns, Columns);
  }

  public override void Apply()
  {
    CastedAction.Text = Text;
    CastedAction.UseDueDate = UseDueDate;
    // The due date and assignee are stored only when their check box is on; otherwise DueDate
    // becomes null and AssignTo empty, even if the form still shows a value.
    CastedAction.DueDate = UseDueDate ? DueDate : null;
    CastedAction.UseAssignTo = UseAssignTo;
    CastedAction.AssignTo = UseAssignTo ? AssignTo : string.Empty;
    CastedAction.DummyValuesEnabled = DummyValuesEnabled;
    // clear values if dummy values disabled
    if (!DummyValuesEnabled)
      foreach (var pair in Columns)
        pair.Name2 = string.Empty;
    // The clone itself becomes the action's collection, so ShowPropertiesOverride clones again
    // before the next edit.
    CastedAction.Columns = Columns;
  }

  private void SetAvailabilityOfControls()
  {
    // Reordering needs at least two columns; with 0 or 1 the button is disabled.
    btnReorder.IsEnabled = ctlColumns.Items.Count > 1;
    if (ctlColumns.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
      foreach (NamePair name in ctlColumns.Items)
      {
        // For each row, two ColumnDefinitions are looked up; a row where either is not found is
        // skipped for that one.
        var nameColumnControl = WpfUtil.FindItemControl<ColumnDefinition>(ctlColumns, name, ResourceStrings.ResolveString(548661408), true);
        var valueColumnControl = WpfUtil.FindItemControl<ColumnDefinition>(ctlColumns, name, ResourceStrings.ResolveString(548661326), false);
        if (nameColumnControl != null)
          nameColumnControl.Width = DummyValuesEnabled ? new GridLength(1d, GridUnitType.Star) : new GridLength(0d);
        if (valueColumnControl != null)
          valueColumnControl.Width = DummyValuesEnabled ? GridLength.Auto : new GridLength(0d);
      }
    WpfUtil.SetVisibility(UseAssignTo, txtAssignedTo);
    WpfUtil.SetVisibility(UseDueDate, ctlDueDate);
    // Resized last, after the visibility changes that can alter the needed size.
    Container.Resize();
  }

  private string Text
  {
    get => ctlText.Text;
    set => ctlText.Text = value;
  }

  private bool UseAssignTo
  {
    get => chkAssignedTo.IsChecked ?? false;
    set => chkAssignedTo.IsChecked = value;
  }

  private string AssignTo
  {
    get => txtAssignedTo.Text;
    set => txtAssignedTo.Text = value;
  }

  private bool UseDueDate
  {
    get => chkDueDate.IsChecked ?? false;
    set => chkDueDate.IsChecked = value;
  }

  private DateTime? DueDate
  {
    get => ctlDueDate.SelectedDate;
    set => ctlDueDate.SelectedDate = value;
  }

  private bool DummyValuesEnabled
  {
    get => chkDummyValues.IsChecked ?? false;
    set => chkDummyValues.IsChecked = value;
  }

  private NamePairCollection? Columns
  {
    // ItemsSource must be a NamePairCollection or null, or the cast throws.
    get => (NamePairCollection)ctlColumns.ItemsSource;
    set
    {
      // Clearing first forces the list to rebuild its rows even when the same collection instance
      // is assigned again.
      ctlColumns.ItemsSource = null;
      ctlColumns.ItemsSource = value;
    }
  }

  private void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
  {
    // Skipped while isRefreshing is set.
    if (!isRefreshing)
      SetAvailabilityOfControls();
  }

  private void ctlColumns_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
  {
    // Only additions and removals refresh the layout; replace, move and reset notifications are
    // ignored here.
    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
        e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
      SetAvailabilityOfControls();
  }

  private void btnReorder_Click(object? sender, RoutedEventArgs e)
  {
    // Reorders the edited clone in place, listing items by Name1, with this control's window as
    // owner.
    ListReorderDialog<NamePair>.ReOrder(Columns!, nameof(NamePair.Name1), null,
      Localize(ResourceStrings.ResolveString(548613892)), null, null, Window.GetWindow(this));
  }

  private void txtName_TextChanged(object sender, TextChangedEventArgs e)
  {
    // Name and value edits only raise PropertyChanged, since they change neither the row count nor
    // the layout.
    if (!isRefreshing)
      RaisePropertyChanged(EventArgs.Empty);
  }

  private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
  {
    if (!isRefreshing)
      RaisePropertyChanged(EventArgs.Empty);
  }

  private void btnAdd_Click(object sender, RoutedEventArgs e)
  {
    Columns!.Add(new NamePair());
    SetAvailabilityOfControls();
  }

  private void btnRemove_Click(object sender, RoutedEventArgs e)
  {
    // The remove button's Tag holds the NamePair of its row.
    Columns!.Remove((NamePair)((ImageButton)sender).Tag);
    SetAvailabilityOfControls();
  }

  private void chkDummyValues_CheckedUnchecked(object sender, RoutedEventArgs e)
  {
    if (!isRefreshing)
    {
      // Toggling dummy values changes the row column widths and also raises PropertyChanged; the
      // assignee and due date toggles only update visibility.
      SetAvailabilityOfControls();
      RaisePropertyChanged(EventArgs.Empty);
    }
  }

  private void chkAssignedTo_CheckedUnchecked(object sender, RoutedEventArgs e)
  {
    if (!isRefreshing)
      SetAvailabilityOfControls();
  }

  private void chkDueDate_CheckedUnchecked(object sender, RoutedEventArgs e)
  {
    if (!isRefreshing)
      SetAvailabilityOfControls();
  }
}
