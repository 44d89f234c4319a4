/*
 * Shows a modal window for one catalog item, with its icon, name, description and info panel, plus
 * one action button whose effect depends on the item's result type. The dialog has two states.
 * Info shows the info and status panels. Action hides them and, for dataset items, shows the
 * related-items panel. OpenFor builds the dialog, sets its owner and shows it modally. On Loaded
 * the view is filled and may switch to Action. Window placement and info panel layout are read
 * from the shared catalog settings on initialization and written back on closing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class CatalogItemDialog : DialogWindowBase
    {
        internal enum ActionState
        {
            Info = 0,
            Action = 1
        }

        /// <summary>
        /// Assigned by the item constructor; every view update and action reads it through GetItem.
        /// </summary>
        private CatalogItem item;

        /// <summary>
        /// Fixed at construction but applied only in OnLoaded, after the view has been filled.
        /// </summary>
        private readonly bool startInActionState;

        /// <summary>
        /// Starts as Info, the enum's zero value, until SetState changes it.
        /// </summary>
        private ActionState state;

        public CatalogItemDialog()
        {
            InitializeComponent();
        }

        public CatalogItemDialog(CatalogItem item, bool startInActionState)
            : this()
        {
            SetItem(item);
            relatedItemsPanel.SetItem(item);
            this.startInActionState = startInActionState;
            // Link items replace the status text with a localized string looked up by its numeric
            // id.
            if (GetItem().ResultType == CatalogResultType.Link){ statusPanel.Text = LocalizedStrings.GetString(977482671); }
        }

        /// <summary>Getter of <see cref="item"/> field. </summary>
        public CatalogItem GetItem()
        {
            return item;
        }

        /// <summary>Setter of <see cref="item"/> field. </summary>
        public void SetItem(CatalogItem value)
        {
            item = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing is set before LoadSettings so the stored size is kept rather than
            // recomputed from content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            LoadSettings();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Marking the key handled stops further routing of Escape after the window closes.
            if (e.Key == Key.Escape) { Close(); e.Handled = true; }
            base.OnKeyDown(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Placement and layout are saved before the base class raises Closing.
            SaveSettings();
            base.OnClosing(e);
        }

        // Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            UpdateItemView();
            // SetState also refreshes the state view that UpdateItemView has just drawn.
            if (startInActionState) { SetState(ActionState.Action); }
        }

        /// <summary>Updates the dialog to reflect the catalog item.</summary>
        private void UpdateItemView()
        {
            iconImage.Source = IconResolver.GetIconImageSource(GetItem().IconName);
            nameText.Text = ((CatalogItemBase)GetItem()).Name;
            descriptionText.Text = GetItem().Description;
            itemInfoPanel.SetItem(GetItem());
            itemInfoPanel.Refresh();
            UpdateStateView();
        }

        /// <summary>Updates the GUI based on the current state of the dialog.</summary>
        private void UpdateStateView()
        {
            // Info shows both panels; Action hides them.
            WpfUtil.SetVisibility(state==ActionState.Info,itemInfoPanel,statusPanel);
            actionButton.Content = state==ActionState.Action? LocalizedStrings.GetString(977475080) : LocalizedStrings.GetString(977475101);
            // The related-items panel is only toggled for dataset items; for other types it keeps
            // its current visibility.
            if (GetItem().ResultType==CatalogResultType.Dataset)
                WpfUtil.SetVisibility(state==ActionState.Action,relatedItemsPanel);
        }

        /// <summary>Performs the action that fits the item type.</summary>
        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            // An Analysis item switches to Action, then ShowAnalysis closes the dialog. A Dataset
            // item only switches state, which reveals the related items. An Action item runs
            // asynchronously. A Link item is opened. Any other result type does nothing.
            if (GetItem().ResultType==CatalogResultType.Analysis)     { SetState(ActionState.Action); ShowAnalysis(); }
            else if (GetItem().ResultType==CatalogResultType.Dataset) { SetState(ActionState.Action); }
            else if (GetItem().ResultType==CatalogResultType.Action)  { RunItem(); }
            else if (GetItem().ResultType==CatalogResultType.Link)    { OpenItem(); }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Closes and opens the related item that has been clicked.</summary>
        private void OnRelatedItemClick(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            // The dialog closes before the related asset is opened, and the open call is not
            // awaited.
            Close();
            WorkspaceControl2.OpenAssetByIdAsync(e.Object.Id);
        }

        // Business logic

        /// <summary>Shows the item in the analysis.</summary>
        private void ShowAnalysis()
        {
            // Both the extra arguments are passed as null.
            Morph.Global.ExplorerAppControl.ShowAnalysisItem(GetItem(), null, null);
            Close();
        }

        /// <summary>Runs the selected item.</summary>
        private async void RunItem()
        {
            // The dialog stays open if execution returns false, so the user can try again.
            if (await CatalogItemLoader2.ExecuteAsync(GetItem(), this)) { Close(); }
        }

        /// <summary>Opens the selected item.</summary>
        private void OpenItem()
        {
            Close();
            // Closes first, then starts opening the item by its id without awaiting.
            WorkspaceControl2.OpenItemByIdAsync(((CatalogItemBase)GetItem()).Id);
        }

        // State

        private ActionState GetState() { return state; }

        /// <summary>
        /// Every state change redraws the state-dependent panels and the button text.
        /// </summary>
        private void SetState(ActionState value)
        {
            state = value;
            UpdateStateView();
        }

        private void LoadSettings()
        {
            CatalogWindowSettings settings = Morph.Global.Configuration.CatalogConfiguration.GetSettings();
            // The same settings object is written by SaveSettings, so the values restored here are
            // the ones saved at the last close.
            ConfigurationUtil.ReadWindowLocationAndSize(this, settings.GetWindowPlacement());
            itemInfoPanel.SetLayout(settings.GetInfoPanelLayout());
        }

        private void SaveSettings()
        {
            CatalogWindowSettings settings = Morph.Global.Configuration.CatalogConfiguration.GetSettings();
            ConfigurationUtil.SaveWindowLocationAndSize(this, settings.GetWindowPlacement());
            settings.SetInfoPanelLayout(itemInfoPanel.GetLayout());
        }

        /// <summary>Shows the dialog for a catalog item.</summary>
        ///<param name="item">Catalog item</param>
        ///<param name="startInActionState">Whether the dialog opens in the action state</param>
        ///<param name="owner">Parent window</param>
        public static void OpenFor(CatalogItem item, bool startInActionState, Window owner)
        {
            var dialog = new CatalogItemDialog(item, startInActionState);
            dialog.Owner = owner;
            // Blocks until the dialog closes.
            dialog.ShowDialog();
        }
    }
}
