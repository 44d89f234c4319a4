/*
 * Creates or edits a board section item, which is either a catalog-backed metric item or a
 * shared-memory item, chosen by the SourceKind selector (index 0 is the metric kind, 1 is shared
 * memory). Show stores the incoming item, opens the dialog modally and returns an item only when
 * the dialog is accepted. LoadFromCommand fills the controls according to the type of the incoming
 * item. The browse handlers update catalogItem or the key box. On acceptance, OnSelectedClick
 * builds a fresh item from the controls and replaces the stored one. The catalogItem field is what
 * carries a loaded or browsed catalog entry into the new metric item.
 */
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Metric;
using Morph.CSContracts.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Interfaces.FileGeneration;
using Morph.CSContracts.Interfaces.FileGeneration.Capabilities;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class MetricSectionDialog : CommandDialogBase
    {
        /// <summary>
        /// Holds the item passed to Show, and after acceptance the newly built item that replaces
        /// it.
        /// </summary>
        private BoardSectionItem sectionItem;

        public MetricSectionDialog()
        {
            InitializeComponent();
        }

        public BoardSectionItem GetSectionItem()
        {
            return sectionItem;
        }

        public void SetSectionItem(BoardSectionItem sectionItem)
        {
            this.sectionItem = sectionItem;
        }

        protected override ChartsFooter GetErrorLabel()
        {
            return KindPanel;
        }

        /// <summary>
        /// An item of any other type, or null, matches no case, so only UpdateControls runs. A
        /// metric item without a catalog id returns before loading anything.
        /// </summary>
        protected override async void LoadFromCommand()
        {
            switch (GetSectionItem())
            {
                case MetricSectionItem item:
                    if (!item.CatalogItemId.HasValue)
                    {
                        return;
                    }

                    SetIsOfflineBoard(true);
                    // The result pairs the loaded item (Item1) with a value that goes to ShowError
                    // (Item2).
                    var result = await LoadCatalogItemAsync(item.CatalogItemId.Value);
                    catalogItem = result.Item1;
                    ShowError(result.Item2);
                    // If the load produced no item, the path box is set to null.
                    SetCatalogPath(catalogItem?.FullPath);
                    break;

                case SharedMemorySectionItem item:
                    SetIsOfflineBoard(false);
                    SetDisplayName(item.DisplayName);
                    SetSharedMemoryKey(item.SharedMemoryKey);
                    break;
            }

            UpdateControls();
        }

        private void CreateSectionItem()
        {
            // The metric item takes its name and id from catalogItem, not from the typed path
            // text, so both stay null if nothing was loaded or browsed.
            if (IsOfflineBoard())
            {
                var metricItem = new MetricSectionItem
                {
                    DisplayName = catalogItem?.Name,
                    CatalogItemId = catalogItem?.Id
                };
                SetSectionItem(metricItem);
                return;
            }

            // The name and key are read trimmed from their boxes.
            var sharedMemoryItem = new SharedMemorySectionItem
            {
                DisplayName = GetDisplayName(),
                SharedMemoryKey = GetSharedMemoryKey()
            };
            SetSectionItem(sharedMemoryItem);
        }

        private void UpdateControls()
        {
            // The two calls use opposite conditions, so exactly one of the two grids is visible.
            WpfUtil.SetVisibility(IsOfflineBoard(), new UIElement[] { MetricGrid });
            WpfUtil.SetVisibility(!IsOfflineBoard(), new UIElement[] { SharedMemoryGrid });
        }

        private async Task<string> SelectSharedMemoryKey(string key)
        {
            var sharedMemories = await FolderBrowser.GetSharedMemoryNames(this);
            if (!CollectionUtil.IsListNullOrEmpty(sharedMemories))
            {
                // The key is boxed as an object because SelectItem takes it by ref and replaces it
                // with the chosen entry, which is then turned into a string.
                object selected = key;
                if (ConnectorNavigator.SelectItem(sharedMemories, ref selected, null, LocalizedStrings.GetString(977471908), this))
                {
                    return selected.ToString();
                }
            }

            // An empty list or a cancelled pick returns the key passed in, so the browse handler
            // keeps what was typed.
            return key;
        }

        private void OnSourceKindChanged(object sender, StringEventArgs e)
        {
            // Switching to shared memory clears any error left over from the catalog side.
            if (!IsOfflineBoard())
            {
                ShowError(null);
            }

            UpdateControls();
        }

        private void OnBrowseCatalogClick(object sender, RoutedEventArgs e)
        {
            // FindItem returns a pair whose second element is cast with as. A miss, or an entry
            // that is not a CatalogItem, gives null and leaves catalogItem and the path box
            // unchanged.
            var item = CatalogLoader.FindItem(PathNormalizer.Normalize(GetCatalogPath(), this)).Item2 as CatalogItem;
            if (item != null)
            {
                catalogItem = item;
                SetCatalogPath(catalogItem.FullPath);
                ShowError(null);
            }
        }

        private async void OnBrowseKeyClick(object sender, RoutedEventArgs e)
        {
            // The untrimmed box text is passed in, so a cancelled pick writes that same text back.
            var key = await SelectSharedMemoryKey(SharedMemoryKeyBox.Text);
            SetSharedMemoryKey(key);
        }

        private void OnSelectedClick(object sender, RoutedEventArgs e)
        {
            CreateSectionItem();
            
            // Setting DialogResult closes the modal dialog, and ShowDialog returns true.
            DialogResult = true;
        }

        bool IsOfflineBoard()
        {
            return SourceKind.SelectedIndex == 0;
        }

        void SetIsOfflineBoard(bool isOfflineBoard)
        {
            SourceKind.SelectedIndex = isOfflineBoard ? 0 : 1;
        }

        string GetCatalogPath()
        {
            return CatalogPathBox.Text.Trim();
        }

        void SetCatalogPath(string path)
        {
            CatalogPathBox.Text = path;
        }

        string GetDisplayName()
        {
            return DisplayNameBox.Text.Trim();
        }

        void SetDisplayName(string displayName)
        {
            DisplayNameBox.Text = displayName;
        }

        string GetSharedMemoryKey()
        {
            return SharedMemoryKeyBox.Text.Trim();
        }

        void SetSharedMemoryKey(string key)
        {
            SharedMemoryKeyBox.Text = key;
        }

        public static BoardSectionItem Show(BoardSectionItem sectionItem, Window owner)
        {
            var accepted = true;
            
            var dialog = new MetricSectionDialog
            {
                Owner = owner
            };
            dialog.SetSectionItem(sectionItem);

            var result = dialog.ShowDialog();

            // The item is returned only for a true result. False, or null when the window is
            // closed some other way, returns default, which is null for this reference type.
            if (result.GetValueOrDefault() == accepted 
                && result.HasValue)
            {
                return dialog.GetSectionItem();
            }

            return default;
        }

        public static BoardSectionItem Show(Window owner)
        {
            // With a null item, LoadFromCommand matches no case, so the dialog opens with the
            // selector's default state and a new item is built on acceptance.
            return Show(null, owner);
        }
    }
}
