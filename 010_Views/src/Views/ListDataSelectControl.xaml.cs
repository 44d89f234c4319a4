/*
 * Edits a mapping from source column names to destination column names, held in one observable
 * list of ColumnMappingItem. When the dataset is not calculated, the list is bound to a list box
 * where rows can be deleted. When it is calculated, the list is bound to generated MappingRow
 * containers. Each Set* method caches its value in a field and pushes it to every realized row.
 * The constructor's generator handler replays all cached values whenever containers are
 * regenerated. User edits raise the changed event, except while _adjustingCheckBox suppresses them
 * during programmatic sync. BuildColumnMappings reads the selected items back as name pairs.
 */
namespace Views
{
   using System;
   using System.Collections;
   using System.Collections.ObjectModel;
   using System.Linq;
   using System.Threading;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using Morph.CSContracts;
   using Morph.CSContracts.Actions;
   using Morph.CSContracts.Util;
   using Morph.DataDrivers.SharePoint;
   using Morph.Wpf.Common.Utils;
   using CSUserControl = System.Windows.Controls.UserControl;

   internal sealed partial class ListDataSelectControl : CSUserControl
   {
      private MetaDataset _metaDataset;
      private SharePointListDriver _sharePointListDriver;
      private TypifiedText _typifiedText;
      /// <summary>
      /// Passed to each row's AllowUserToAlterDynamicControl; cached so regenerated rows receive it
      /// again.
      /// </summary>
      private bool _allowEnableDynamicControlSync;
      /// <summary>
      /// Passed to each row's SetShowHidden; cached for the same replay as the fields above.
      /// </summary>
      private bool _dynamicSyncEnabled;
      private ObservableCollection<ColumnMappingItem> _nameMap;
      /// <summary>
      /// True while the list box view is active; in that mode
      /// EnableDisableSyncToggleButtonCheckBoxes does nothing.
      /// </summary>
      private bool _isManualMap;
      /// <summary>
      /// Set while code writes checkbox and row values, so the click and text handlers do not
      /// report those writes as user changes.
      /// </summary>
      private bool _adjustingCheckBox;
      /// <summary>
      /// Backing delegate for the changed event, updated without locks by AddChangedHandler and
      /// RemoveChangedHandler.
      /// </summary>
      private EventHandler _mapChanged;

      public ListDataSelectControl()
      {
         InitializeComponent();

         // Rows are created by the generator, possibly after the Set* calls ran. Once containers
         // exist, every cached value is pushed again so new rows are not left without a driver,
         // text, dataset or flags.
         this.ColumnsItemsControl.ItemContainerGenerator.StatusChanged += delegate(object sender, EventArgs e)
         {
            if (this.ColumnsItemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
               this.SetDriver(this._sharePointListDriver);
               this.SetSelectedText(this._typifiedText);
               this.SetDataset(this._metaDataset);
               this.SetAllowSelection(this._allowEnableDynamicControlSync);
               this.SetShowHidden(this._dynamicSyncEnabled);
               this.EnableDisableSyncToggleButtonCheckBoxes();
            }
         };
      }

      public void LoadMappings(NamePairCollection inputMap, MetaDataset metaDataset)
      {
         _metaDataset = metaDataset;

         _nameMap = new ObservableCollection<ColumnMappingItem>();

         // Non-calculated path: every input pair becomes a selected item with index -1, shown in
         // the editable list box.
         if (!MetaDataset.IsCalculated(metaDataset))
         {
            foreach (var nameMap in inputMap)
            {
               this._nameMap.Add(new ColumnMappingItem(nameMap.Name1, nameMap.Name2, true, false, -1));
            }

            this.MappingListBox.ItemsSource = (IEnumerable)this._nameMap;
            this.EnableDisableDeleteRowItemButton();

            this.SetCalculatedMode(true);
         }
         else
         {
            // Calculated path: one item per dataset field in field order, carrying its position i.
            var source = metaDataset.Dataset.FieldNames.ToList<string>();

            for (int i = 0; i <= source.Count - 1; ++i)
            {
               // find that name in the column map if it exists

               var nmp = inputMap.SingleOrDefault(by => by.Name1 == source[i]);

               if (nmp != null)
               {
                  this._nameMap.Add(new ColumnMappingItem(nmp.Name1, nmp.Name2, true, false, i));
               }
               else
               {
                  // not found, so needs to be mapped

                  this._nameMap.Add(new ColumnMappingItem(source[i], string.Empty, false, false, i));
               }
            }
            // Pairs whose Name1 is not a dataset field are appended after the field rows,
            // selected, with the fourth flag true and index -1. Example: fields A,B and map {A→X,
            // C→Y} give A→X (0, selected), B→"" (1, unselected), C→Y (-1, flagged).
            var hashSet = new System.Collections.Generic.HashSet<string>((System.Collections.Generic.IEnumerable<string>)source);

            foreach (var namePair in inputMap)
            {
               if (!hashSet.Contains(namePair.Name1))
               {
                  this._nameMap.Add(new ColumnMappingItem(namePair.Name1, namePair.Name2, true, true, -1));
               }
            }
            this.ColumnsItemsControl.ItemsSource = (IEnumerable)this._nameMap;
            // Returns early if containers are not generated yet; the generator handler repeats the
            // sync later.
            EnableDisableSyncToggleButtonCheckBoxes();

            SetCalculatedMode(false);
         }

         // Uses the mode just set by SetCalculatedMode in either branch.
         WpfUtil.SetVisibility(this._isManualMap, this.MappingHeader);
      }

      public void SetSelectedText(TypifiedText destinationTableTypifiedText)
      {
         _typifiedText = destinationTableTypifiedText;

         // Only rows that are currently realized in the virtualizing panel are reached here; the
         // generator handler covers rows realized later. The same walk is used by the setters and
         // ResetRows below.
         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp != null)
         {
            foreach (var child in vsp.Children)
            {
               var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (table != null)
               {
                  table.SetDestinationTableTypifiedText(this._typifiedText);
               }
            }
         }
      }

      public void SetDriver(SharePointListDriver sharePointListDriver)
      {
         _sharePointListDriver = sharePointListDriver;

         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp != null)
         {
            foreach (var child in vsp.Children)
            {
               var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (table != null)
               {
                  table.SetSharePointListDriver(this._sharePointListDriver);
               }
            }
         }
      }

      public void SetDataset(MetaDataset metaDataset)
      {
         _metaDataset = metaDataset;

         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp != null)
         {
            foreach (var child in vsp.Children)
            {
               var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (table != null)
               {
                  table.SetMetaDataset(this._metaDataset);
               }
            }
         }
      }

      public void SetAllowSelection(bool allow)
      {
         _allowEnableDynamicControlSync = allow;

         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp != null)
         {
            foreach (var child in vsp.Children)
            {
               var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (table != null)
               {
                  table.AllowUserToAlterDynamicControl(this._allowEnableDynamicControlSync);
               }
            }
         }
      }

      public void SetShowHidden(bool show)
      {
         _dynamicSyncEnabled = show;

         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp == null)
         {
            return;
         }

         foreach (var child in vsp.Children)
         {
            var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

            if (table != null)
            {
               table.SetShowHidden(this._dynamicSyncEnabled);
            }
         }
      }

      /// <summary>
      /// Not cached, so rows realized after this call are not reset by the generator handler.
      /// </summary>
      public void ResetRows()
      {
         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp != null)
         {
            foreach (var child in vsp.Children)
            {
               var table = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (table != null)
               {
                  table.ResetDynamicCheckBox();
               }
            }
         }
      }

      /// <summary>
      /// Copies each item's IsSelected and DbColumnName into its row's checkbox and text, finding
      /// the item through the checkbox Tag.
      /// </summary>
      private void EnableDisableSyncToggleButtonCheckBoxes()
      {
         if (this.ColumnsItemsControl.ItemsSource == null)
         {
            return;
         }

         if (this._isManualMap)
         {
            return;
         }

         var vsp = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.ColumnsItemsControl);

         if (vsp == null)
         {
            return;
         }

         // Raised before the writes below, because setting IsChecked and Text fires the handlers
         // that would otherwise raise the changed event.
         _adjustingCheckBox = true;

         foreach (UIElement child in vsp.Children)
         {
            var checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);

            // The row text is only updated when a checkbox carrying a ColumnMappingItem tag is
            // found in the same container.
            if (checkBox != null && checkBox.Tag is ColumnMappingItem item)
            {
               checkBox.IsChecked = item.IsSelected;

               var row = WpfUtil.FindFirstVisualChild<MappingRow>((ContentPresenter)child);

               if (row != null)
               {
                  row.Text = item.DbColumnName;
               }
            }
         }

         _adjustingCheckBox = false;
      }

      private void Map_ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         this.EnableDisableDeleteRowItemButton();
      }

      private void DeleteButtonRowItem_ButtonClick(object sender, RoutedEventArgs e)
      {
         if (this._nameMap == null)
         {
            return;
         }

         int selectedIndex = this.MappingListBox.SelectedIndex;

         // Copied to a list first, because removing items changes SelectedItems while it is being
         // enumerated.
         var list = this.MappingListBox.SelectedItems.Cast<ColumnMappingItem>().ToList();

         for (int i = list.Count - 1; i >= 0; i--)
         {
            _nameMap.Remove(list[i]);
         }

         // Keeps the same index, clamped to the last item. Example: 5 items with index 4 selected,
         // one deleted, leaves index 3. When the list is now empty, Count - 1 is -1 and the
         // selection is cleared.
         this.MappingListBox.SelectedIndex = ((selectedIndex <= this.MappingListBox.Items.Count - 1) ? selectedIndex : (this.MappingListBox.Items.Count - 1));

         this.OnChanged(EventArgs.Empty);
      }

      private void EnableDisableDeleteRowItemButton()
      {
         this.RemoveButton.IsEnabled = this.MappingListBox.SelectedItems.Count > 0;
      }

      private void ToggleButtonCheckBox_ButtonClick(object sender, RoutedEventArgs e)
      {
         if (!_adjustingCheckBox)
         {
            OnChanged(EventArgs.Empty);
         }
      }

      /// <summary>
      /// Sender is a MappingRow whose Tag is its ColumnMappingItem; a null text is stored as an
      /// empty string.
      /// </summary>
      private void DBColumnNames_OnTextChanged(object sender, TextChangedEventArgs e)
      {
         if (_adjustingCheckBox)
         {
            return;
         }

         var row = (MappingRow)sender;
         var nameMap = (ColumnMappingItem)row.Tag;
         nameMap.DbColumnName = row.Text ?? string.Empty;

         OnChanged(EventArgs.Empty);
      }

      /// <returns><see langword="true"/> if the manual map is currently showing, else <see langword="false"/></returns>
      public bool IsCalculatedMode()
      {
         return this._isManualMap;
      }

      /// <summary>
      /// True shows MappingPanel and hides EmptyBorder; false does the reverse.
      /// </summary>
      public void SetCalculatedMode(bool isManuallyMapping)
      {
         this._isManualMap = isManuallyMapping;

         WpfUtil.SetVisibility(!this._isManualMap, this.EmptyBorder);
         WpfUtil.SetVisibility(this._isManualMap, this.MappingPanel);
      }

      /// <summary>
      /// Only selected items are emitted, as ColumnName to DbColumnName pairs. A null or empty list
      /// yields an empty collection.
      /// </summary>
      public SharePointColumnMappingCollection BuildColumnMappings()
      {
         var manualMap = new SharePointColumnMappingCollection();

         if (!CollectionUtil.IsListNullOrEmpty(this._nameMap))
         {
            foreach (var item in this._nameMap)
            {
               if (item.IsSelected)
               {
                  manualMap.Add(new NamePair(item.ColumnName, item.DbColumnName));
               }
            }
         }

         return manualMap;
      }

      /// <summary>
      /// Compare-and-swap loop: if another thread replaced the delegate between the read and the
      /// write, CompareExchange returns the newer value and the combine is retried against it.
      /// </summary>
      public void AddChangedHandler(EventHandler mod)
      {
         EventHandler eventHandler = this._mapChanged;
         EventHandler eventHandler2;

         do
         {
            eventHandler2 = eventHandler;
            var value = (EventHandler)Delegate.Combine(eventHandler2, mod);
            eventHandler = Interlocked.CompareExchange(ref this._mapChanged, value, eventHandler2);
         }
         while ((object)eventHandler != eventHandler2);
      }

      /// <summary>
      /// Same retry loop as AddChangedHandler, using Delegate.Remove.
      /// </summary>
      public void RemoveChangedHandler(EventHandler mod)
      {
         EventHandler eventHandler = this._mapChanged;
         EventHandler eventHandler2;

         do
         {
            eventHandler2 = eventHandler;
            var value = (EventHandler)Delegate.Remove(eventHandler2, mod);
            eventHandler = Interlocked.CompareExchange(ref this._mapChanged, value, eventHandler2);
         }
         while ((object)eventHandler != eventHandler2);
      }

      private void OnChanged(EventArgs e)
      {
         // Reads the field once, so a handler removed concurrently cannot cause a null invocation.
         this._mapChanged?.Invoke(this, e);
      }
   }
}
