/*
 * A modal dialog for editing a catalog item and saving it into a catalog directory. ShowWindow
 * builds the window around an item, dataset and analysis view and shows it modally. When the item
 * is saved, ShowWindow hands the analysis-view toggle back through its ref parameter. Changing the
 * result type swaps the result view between an inline grid slot and its own tab. OK validates,
 * copies the controls back and saves, and the window closes only if the save reports a change. A
 * static delegate field, updated without locks, lets other code hear about items saved from any
 * instance, and window layout persists in the catalog configuration.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.FSContracts;
using Morph.Controls;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using static Morph.Global;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// A window for editing the properties of a catalog item.
    /// </summary>
    internal sealed partial class CatalogEvents : DialogWindowBase
    {
        #region Fields

        /// <summary>
        /// This is set by ShowWindow before the window is shown. SetAddedItemData writes the edited
        /// values into this object.
        /// </summary>
        private CatalogItem mAddedItem;
        private bool mIsAnalysisViewAvailable;
        private Dataset mDataset;
        /// <summary>
        /// The result view lives in one of two places: in mResultContainer when CanEdit is false,
        /// or in mResultViewTabItem when it is true.
        /// </summary>
        private CatalogItemViewBase mResultView;
        private CatalogResultControl mResultControl;
        /// <summary>
        /// This holds the result being edited. It is the item's own result while the selected type
        /// matches the item's type, and a newly created result otherwise.
        /// </summary>
        private CatalogResultBase mResult;

        /// <summary>
        /// This is null when there is no result view or when the view is shown inline.
        /// </summary>
        private TabItem mResultViewTabItem;
        private TabItem mResultTabItem;

        /// <summary>
        /// The field is static, so handlers added here hear about saves from every instance of the
        /// window.
        /// </summary>
        private static ObjectEventHandler<CatalogItem> _CatalogAddedEvent;
        private AnalysisView mAnalysisView;
        /// <summary>
        /// This is true while LoadParent fills the controls, so that result-type change events are
        /// ignored.
        /// </summary>
        private bool mIsLoading = false;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new CatalogEvents instance.
        /// </summary>
        public CatalogEvents()
        {
            this.InitializeComponent();

            cmbImageName.ItemsSource = IconLibrary.GetIcons();
            // The page gives this box no options; it takes the enum's members in order, as its selection is read as the enum.
            cmbResultType.Initialize<CatalogResultType>();

            // Size, position and column width are restored before ShowWindow applies its
            // properties and shows the window.
            this.LoadFromConfigFile();
        }

        #endregion Constructors

        #region Properties

        public CatalogItem AddedItem
        {
            get
            {
                return this.mAddedItem;
            }
            private set
            {
                this.mAddedItem = value;
            }
        }

        public bool CanOpenAnalysisView
        {
            get
            {
                return mIsAnalysisViewAvailable;
            }
            private set
            {
                mIsAnalysisViewAvailable = value;
            }
        }

        public Dataset Dataset
        {
            get
            {
                return this.mDataset;
            }
            private set
            {
                this.mDataset = value;
            }
        }

        protected override bool HasMaximizeButton => true;

        public AnalysisView ViewData
        {
            get
            {
                return this.mAnalysisView;
            }
            private set
            {
                this.mAnalysisView = value;
            }
        }

        #endregion Properties

        #region Methods

        // Protected Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Disable size-to-content (the default size setting) and enable resizing.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Settings are saved on every close, including Cancel, the close button and a
            // successful OK.
            this.SaveToConfigFile();

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            this.mResultView?.Load();

            // Focus the owner window when this window is closed (the framework gives
            // focus to another window in the application, though).
            if (base.Owner != null)
            {
                base.Owner.Activate();
            }

            base.OnClosed(e);
        }


        // Private Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadParent is async void and is not awaited. Its work after the directory lookup
            // finishes after this handler has returned.
            this.LoadParent();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                this.SetAddedItemData();

                // If the save reports no change, DialogResult is not set and the window stays
                // open.
                if (await this.SaveAddedItem())
                {
                    this.DialogResult = true;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private async void tcmView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mResultTabItem != null)
            {
                if (tcmView.SelectedItem == mResultTabItem && this.mResultControl != null)
                {
                    // Awaiting the delay yields, so ShowResult runs on a later dispatcher turn,
                    // after this selection change has been handled.
                    await Task.Delay(1);

                    this.mResultControl.ShowResult(this.mResultView);
                }
            }
        }

        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // During LoadParent this is skipped, because LoadParent calls both methods itself in
            // the order it needs.
            if (!mIsLoading)
            {
                this.SelectResultViewForResultType();
                this.LoadDataGrid();
            }
        }

        private void SelectResultViewForResultType()
        {
            // The previous view is taken out of wherever it was placed before the new view is
            // built.
            if (this.mResultView != null)
            {
                if (!this.mResultView.CanEdit())
                {
                    this.mResultContainer.Children.Remove(this.mResultView);
                }
                else
                {
                    this.tcmView.Items.Remove(this.mResultViewTabItem);
                    this.mResultViewTabItem = null;
                }
            }

            // Say the item was saved with type A, and the user picks B and then A again. A reuses
            // the item's stored Result, while B gets a fresh one from Create, so B's edits are
            // dropped when the user switches away.
            this.mResult = this.AddedItem.ResultType == this.GetSelectedResultType() ? this.AddedItem.Result : CatalogResultBase.Create(this.GetSelectedResultType());
            this.txtResultTypeDescription.Text = HelperUtil.GetDescription(this.mResult);
            this.mResultView = CatalogItemViewBase.CreateForResult(this.AddedItem, this.GetSelectedResultType(), this.mResult);

            if (this.mResultView != null)
            {
                if (!this.mResultView.CanEdit())
                {
                    WpfUtil.AddToGrid(this.mResultView, this.mResultContainer, 0, 0, 2, 1);
                }
                else
                {
                    this.mResultViewTabItem = new TabItem();
                    this.mResultViewTabItem.Header = this.mResultView.GetDescription();
                    this.mResultViewTabItem.Content = this.mResultView;
                    this.mResultViewTabItem.Style = (Style)base.FindResource("CatalogTab");

                    this.mResultView.Margin = new Thickness(10);
                    // Index 1 puts the editable view's tab right after the first tab.
                    this.tcmView.Items.Insert(1, this.mResultViewTabItem);
                }

                this.mResultView.Initialize();
                // The handler is attached to each newly created view.
                this.mResultView.AddStringHandler((sender, e) =>
                {
                    // Fills the name from the chosen value's file name only while the item has no
                    // saved name and txtName is empty, so a name the user typed is kept.
                    if (string.IsNullOrEmpty(this.AddedItem.Name) && string.IsNullOrEmpty(this.CatalogItemName))
                    {
                        this.txtName.Text = FileSystemUtil.SafeGetFileNameWithoutExtension(e.Value);
                    }
                });
            }
        }

        private void CreateResultTab()
        {
            // The tab is built from AddedItem.ResultType, not the selected type, and only
            // LoadParent calls this method. So the tab follows the type the item was loaded with.
            this.mResultControl = CatalogResultControl.CreateCatalogResult(this.AddedItem.ResultType);

            if (this.mResultControl != null)
            {
                this.mResultTabItem = new TabItem();
                this.mResultTabItem.Header = this.mResultControl.GetDescription();
                this.mResultTabItem.Content = this.mResultControl;
                this.mResultTabItem.Style = (Style)base.FindResource("CatalogTab");

                // With a result view tab at index 1, the result tab goes to index 2. Without one,
                // it takes index 1.
                this.tcmView.Items.Insert(this.mResultViewTabItem == null ? 1 : 2, this.mResultTabItem);
                this.mResultControl.Margin = new Thickness(10);
                this.mResultControl.SetCatalogResult(this.AddedItem.Result);
            }
        }

        private bool IsAnalysisViewVisible
        {
            get
            {
                return tglAnalysisViewVisibility.IsChecked.Value;
            }
            set
            {
                tglAnalysisViewVisibility.IsChecked = value;
            }
        }

        private void LoadFromConfigFile()
        {
            // This reads the same settings object that SaveToConfigFile writes, so the layout
            // carries over between openings.
            MainWindowSettings2 catalogConfiguration = Configuration.CatalogConfiguration.GetSettings();

            ConfigurationUtil.ReadWindowLocationAndSize(this, catalogConfiguration.GetLayout());
            this.mInputControlPerspective.SetColumnWidth(catalogConfiguration.GetAttributeValue());
        }

        /// <summary>
        /// This overload starts with the toggle off and throws away the user's choice.
        /// </summary>
        public static bool ShowWindow(CatalogItem addedItem, bool canOpenAnalysisView, Dataset dataset, AnalysisView viewData, Window owner)
        {
            bool showMapTab = false;
            return ShowWindow(addedItem, ref showMapTab, canOpenAnalysisView, dataset, viewData, owner);
        }

        /// <summary>
        /// Shows the add window.
        /// </summary>
        /// <param name="addedItem">The object whose properties are edited.</param>
        /// <param name="analysisViewVisible">If true, the analysis view is shown; receives the user's choice.</param>
        /// <param name="canOpenAnalysisView">If true, the analysis view can be shown.</param>
        /// <param name="dataset">The dataset used for the fields of the item.</param>
        /// <param name="viewData">The analysis view assigned to the item.</param>
        /// <param name="owner">The parent of the window.</param>
        /// <returns>True if the item was saved, false if not.</returns>
        public static bool ShowWindow(CatalogItem addedItem, ref bool analysisViewVisible, bool canOpenAnalysisView, Dataset dataset, AnalysisView viewData, Window owner)
        {
            // The initializer's setters run after the constructor, so the saved layout is already
            // applied, and the toggle is set before the window shows.
            CatalogEvents addCatalogItemWindow = new CatalogEvents
            {
                AddedItem = addedItem,
                CanOpenAnalysisView = canOpenAnalysisView,
                Dataset = dataset,
                ViewData = viewData,
                IsAnalysisViewVisible = analysisViewVisible,
                Owner = owner
            };

            // A null DialogResult, which comes from Cancel or the close button, counts as false.
            bool ok = addCatalogItemWindow.ShowDialog().GetValueOrDefault();

            if (ok)
            {
                // The ref value changes only after a successful save; otherwise the caller's value
                // is left as it was.
                analysisViewVisible = addCatalogItemWindow.IsAnalysisViewVisible;
            }

            return ok;
        }

        public static void AddCatalogItemEventHandler(ObjectEventHandler<CatalogItem> e)
        {
            // This is a lock-free update. It combines the handler with a snapshot and swaps it in
            // only if the field still holds that snapshot. If another thread changed the field in
            // between, it retries with the value that thread wrote.
            ObjectEventHandler<CatalogItem> current = _CatalogAddedEvent;
            ObjectEventHandler<CatalogItem> orig;
            ObjectEventHandler<CatalogItem> comp;

            do
            {
                orig = current;
                comp = (ObjectEventHandler<CatalogItem>)Delegate.Combine(orig, e);
                current = System.Threading.Interlocked.CompareExchange(ref _CatalogAddedEvent, comp, orig);
            } while (current != orig);
        }

        public static void RemoveCatalogItemEventHandler(ObjectEventHandler<CatalogItem> e)
        {
            // This uses the same retry loop as adding. Removing the last handler leaves the field
            // null, and removing a handler that is not present leaves the list as it was.
            ObjectEventHandler<CatalogItem> current = _CatalogAddedEvent;
            ObjectEventHandler<CatalogItem> orig;
            ObjectEventHandler<CatalogItem> comp;

            do
            {
                orig = current;
                comp = (ObjectEventHandler<CatalogItem>)Delegate.Remove(orig, e);
                current = System.Threading.Interlocked.CompareExchange(ref _CatalogAddedEvent, comp, orig);
            } while (current != orig);
        }

        private static void OnCatalogAdded(object sender, ObjectEventArgs<CatalogItem> e)
        {
            // The field is read once, so no handlers are called when it is null.
            _CatalogAddedEvent?.Invoke(sender, e);
        }

        private static void OnCatalogAdded(object sender, CatalogItem e)
        {
            OnCatalogAdded(sender, new ObjectEventArgs<CatalogItem>(e));
        }

        private void SaveToConfigFile()
        {
            MainWindowSettings2 catalogConfiguration = Configuration.CatalogConfiguration.GetSettings();

            ConfigurationUtil.SaveWindowLocationAndSize(this, catalogConfiguration.GetLayout());
            catalogConfiguration.SetAttributeValue(this.mInputControlPerspective.GetColumnWidth());
        }
        #endregion Methods
    }
}
