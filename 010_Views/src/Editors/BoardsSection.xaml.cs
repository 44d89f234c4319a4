/*
 * Shows one board section item as a tile whose visible parts depend on its view model and an
 * edit-mode flag. UpdateLayoutState chooses among the empty, default, link and edit panels, and it
 * runs when a view model comes through the constructor or when edit mode changes. Outside edit
 * mode, a press on the default grid opens the item, either by launching a URL or by opening a
 * catalog item by id. In edit mode, presses go to EditItem, which shows a dialog and, on confirm,
 * stores the new item and raises the item-changed event with the old and new items. Listeners are
 * kept in delegate fields that are swapped with compare-and-swap loops.
 */
#pragma warning disable 1591

namespace Editors {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Morph.CSContracts.Boards;
    using Morph.CSContracts.Boards.SpeedDial;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts;

    /// <summary>
    /// BoardsSection.xaml の相互作用ロジック
    /// </summary>
    internal sealed class BoardSectionItemView : UserControl, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Set this before UpdateLayoutState or any mouse handler runs, because they dereference it
        /// directly; the view-model constructor sets it first.
        /// </summary>
        private BoardItemViewModel viewModel;
        /// <summary>
        /// Change this only through SetIsEditMode so that the layout is refreshed.
        /// </summary>
        private bool isEditMode;
        /// <summary>
        /// Multicast delegate for item-changed listeners; each receives a tuple of (previous item,
        /// new item).
        /// </summary>
        private Morph.CSContracts.ObjectEventHandler<Tuple< Morph.CSContracts.Boards.BoardSectionItem,Morph.CSContracts.Boards.BoardSectionItem>> itemChanged;
        /// <summary>
        /// Multicast delegate for click listeners, raised only from the item button handler.
        /// </summary>
        private System.EventHandler clicked;
        internal StackPanel editPanel;
        internal Grid defaultGrid;
        internal Ellipse statusIndicator;
        internal Image iconImage;
        internal Border iconBorder;
        internal EllipsisTextBlock titleText;
        internal Border emptyBorder;
        internal TextBlock subtitleText;
        internal Border linkBorder;
        internal EllipsisTextBlock linkText;
        /// <summary>
        /// Guards InitializeComponent so the markup is loaded at most once per instance.
        /// </summary>
        private bool contentLoaded;
        /// <summary>
        /// Loads the markup but sets no view model and runs no layout pass, so panel visibility
        /// stays as the markup declares until SetIsEditMode is called after SetViewModel.
        /// </summary>
        public BoardSectionItemView() {
            this.InitializeComponent();
        }
        public BoardSectionItemView(BoardItemViewModel d) :
                this() {
            // SetViewModel must come before UpdateLayoutState, which reads the view model;
            // DataContext is set to the same object so markup bindings see it too.
            this.SetViewModel(d);
            this.DataContext = d;
            this.UpdateLayoutState();
        }
        public BoardItemViewModel GetViewModel() {
            return viewModel;
        }
        public void SetViewModel(BoardItemViewModel d) {
            this.viewModel = d;
        }
        /// <summary>
        /// Visibility follows these rules: emptyBorder when edit mode is on and fin() is true;
        /// defaultGrid when fin() and fil() are both false; linkBorder when fil() is true;
        /// editPanel when edit mode is on and fin() is false. Example: edit mode on, fin() false
        /// and fil() true shows linkBorder and editPanel, and hides defaultGrid and emptyBorder.
        /// </summary>
        private void UpdateLayoutState() {
            WpfUtil.SetVisibility(this.GetIsEditMode() && this.GetViewModel().fin(), this.emptyBorder);
            WpfUtil.SetVisibility(!this.GetViewModel().fin() && !this.GetViewModel().fil(), this.defaultGrid);
            WpfUtil.SetVisibility(this.GetViewModel().fil(), this.linkBorder);
            WpfUtil.SetVisibility(this.GetIsEditMode() && !this.GetViewModel().fin(), this.editPanel);
            // In edit mode the title ends 53 units from the right edge instead of 5, and the link
            // text is left-aligned instead of centred.
            this.titleText.Margin = this.GetIsEditMode() ? new Thickness(0, 0, 53, 0) : new Thickness(0, 0, 5, 0);
            this.linkText.HorizontalAlignment = this.GetIsEditMode() ? HorizontalAlignment.Left : HorizontalAlignment.Center;
            // Link text is refreshed only when fil() is true; otherwise it keeps its last value
            // while hidden.
            if (this.GetViewModel().fil()) {
                this.linkText.Text = this.GetViewModel().fim();
            }
        }
        /// <summary>
        /// EditItem returns at once outside edit mode, so this button does nothing then.
        /// </summary>
        private void OnEditButtonClick(object d, RoutedEventArgs e) {
            this.EditItem(this.GetViewModel().fih());
        }
        /// <summary>
        /// Hovering swaps the indicator and icon background to one brush resource, shows fij() as
        /// the title and uses normal weight. OnGridMouseLeave restores the other brush, DisplayName
        /// and bold, so the two handlers must change the same properties.
        /// </summary>
        private void OnGridMouseEnter(object d, MouseEventArgs e) {
            this.statusIndicator.Fill = ((Brush)(this.FindResource(LocalizedStrings.mal(977440430))));
            this.iconBorder.Background = ((Brush)(this.FindResource(LocalizedStrings.mal(977440430))));
            this.titleText.Text = this.GetViewModel().fij();
            this.titleText.FontWeight = FontWeights.Normal;
        }
        private void OnGridMouseLeave(object d, MouseEventArgs e) {
            this.statusIndicator.Fill = ((Brush)(this.FindResource(LocalizedStrings.mal(977516344))));
            this.iconBorder.Background = ((Brush)(this.FindResource(LocalizedStrings.mal(977516344))));
            this.titleText.Text = this.GetViewModel().DisplayName;
            this.titleText.FontWeight = FontWeights.Bold;
        }
        /// <summary>
        /// Only notifies click listeners; opening the item is done by the default grid's MouseDown
        /// handler.
        /// </summary>
        private void OnItemButtonClick(object d, RoutedEventArgs e) {
        	this.OnClicked(EventArgs.Empty);
        }
        /// <summary>
        /// Returns at once outside edit mode. A null argument (from the empty border) is passed to
        /// the dialog as is. The parameter is reused for the dialog's result, which is null on
        /// cancel. On confirm, the old item is read before fii stores the new one, so listeners
        /// receive (old, new) in that order.
        /// </summary>
        private void EditItem(Morph.CSContracts.Boards.BoardSectionItem d) {
            if (false == this.GetIsEditMode()) {
                return;
            }
            d = (BoardSectionItemDialog.ShowEditDialog(d, Window.GetWindow(this)));
            if (null != d) {
                Morph.CSContracts.Boards.BoardSectionItem e = this.GetViewModel().fih();
                this.GetViewModel().fii(d);
                this.OnItemChanged(e, d);
            }
        }
        /// <summary>
        /// URL items are launched and return early. Catalog items are opened by id only when the id
        /// has a value. Any other item type, and null, is ignored.
        /// </summary>
        private void OpenItem(Morph.CSContracts.Boards.BoardSectionItem d) {
            SpeedDialUrlItem e = d as SpeedDialUrlItem;
            if (null != e) {
                Launcher.fle(e.Url);
                return;
            }
            SpeedDialCatalogItem s = d as SpeedDialCatalogItem;
            if (null != s) {
                if (!s.CatalogItemId.HasValue) {
                    return;
                }
                WorkspaceControl2.OpenItemByIdAsync(s.CatalogItemId.Value);
            }
        }
        public bool GetIsEditMode() {
            return this.isEditMode;
        }
        /// <summary>
        /// Re-runs the layout, which reads the view model, so a view model must already be set.
        /// </summary>
        public void SetIsEditMode(bool d) {
            this.isEditMode = d;
            this.UpdateLayoutState();
        }

        /// <summary>
        /// Adds a listener without a lock: it reads the current delegate, builds a combined one,
        /// and stores it only if the field still holds what was read. If another thread changed the
        /// field in between, CompareExchange returns the newer value and the loop retries with it.
        /// </summary>
        public void AddItemChangedHandler(ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> d) {
            Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> e = this.itemChanged;
            Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> s;
            do {
                s = e;
                Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> t = ((Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>>)(System.Delegate.Combine(s, d)));
                e = System.Threading.Interlocked.CompareExchange(ref this.itemChanged, t, s);
            } while ((e != s));
        }
        /// <summary>
        /// Same compare-and-swap loop as the add method, using Delegate.Remove; removing a handler
        /// that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveItemChangedHandler(ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> d) {
            Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> e = this.itemChanged;
            Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> s;
            do {
                s = e;
                Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>> t = ((Morph.CSContracts.ObjectEventHandler<Tuple<Morph.CSContracts.Boards.BoardSectionItem, Morph.CSContracts.Boards.BoardSectionItem>>)(System.Delegate.Remove(s, d)));
                e = System.Threading.Interlocked.CompareExchange(ref this.itemChanged, t, s);
            } while ((e != s));
        }
        /// <summary>
        /// Same compare-and-swap pattern for click listeners.
        /// </summary>
        public void AddClickedHandler(System.EventHandler d) {
            System.EventHandler e = this.clicked;
            System.EventHandler s;
            do {
                s = e;
                System.EventHandler t = ((System.EventHandler)(System.Delegate.Combine(s, d)));
                e = System.Threading.Interlocked.CompareExchange(ref this.clicked, t, s);
            } while ((e != s));
        }
        public void RemoveClickedHandler(System.EventHandler d) {
            System.EventHandler e = this.clicked;
            System.EventHandler s;
            do {
                s = e;
                System.EventHandler t = ((System.EventHandler)(System.Delegate.Remove(s, d)));
                e = System.Threading.Interlocked.CompareExchange(ref this.clicked, t, s);
            } while ((e != s));
        }
        /// <summary>
        /// The null-conditional invoke reads the field once, so a handler removed at the same
        /// moment cannot cause a call through null.
        /// </summary>
        protected void OnItemChanged(Morph.CSContracts.Boards.BoardSectionItem d, Morph.CSContracts.Boards.BoardSectionItem e) {
            this.itemChanged?.Invoke(this, new ObjectEventArgs<System.Tuple<Morph.CSContracts.Boards.BoardSectionItem,Morph.CSContracts.Boards.BoardSectionItem>>(new System.Tuple< Morph.CSContracts.Boards.BoardSectionItem,Morph.CSContracts.Boards.BoardSectionItem>(d, e)));
        }

        protected void OnClicked(System.EventArgs d) {
            this.clicked?.Invoke(this, d);
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            #pragma warning disable 436
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LocalizedStrings.mal(977392342), System.UriKind.Relative);

            #line 1 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            
            #line default
            #line hidden
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line 1 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"

            #line default
            #line hidden
            #pragma warning restore 436
        }
        
        /// <summary>
        /// Builds a delegate of the requested type, bound to the method of this instance that has
        /// the given name.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(Type d, string e) {
            return System.Delegate.CreateDelegate(d, this, e);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            #pragma warning disable 436
            // The markup loader calls this once per connected element with that element's id. Each
            // case stores the element in its field, and ids 2, 7 and 9 also attach mouse handlers.
            switch (connectionId)
            {
            case 1:
            this.editPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 2:
            this.defaultGrid = ((System.Windows.Controls.Grid)(target));
            
            #line 20 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            this.defaultGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(
            (object s,MouseButtonEventArgs t)=> {
                // A press on the default grid opens the item only outside edit mode; in edit mode
                // it is ignored.
                if (this.GetIsEditMode()) {
            		return;
            	}
                this.OpenItem(this.GetViewModel().fih());
            }
            );
            
            #line default
            #line hidden
            
            #line 21 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            this.defaultGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnGridMouseEnter);
            
            #line default
            #line hidden
            
            #line 22 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            this.defaultGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnGridMouseLeave);
            
            #line default
            #line hidden
            return;
            case 3:
            this.statusIndicator = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 4:
            this.iconImage = ((System.Windows.Controls.Image)(target));
            return;
            case 5:
            this.iconBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.titleText = ((EllipsisTextBlock)(target));
            return;
            case 7:
            this.emptyBorder = ((System.Windows.Controls.Border)(target));
            
            #line 40 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            this.emptyBorder.MouseDown += new System.Windows.Input.MouseButtonEventHandler(
            (object v,MouseButtonEventArgs x)=> {
                // The empty border reacts only in edit mode, and it opens the dialog with null as
                // the item.
                if (this.GetIsEditMode()) {
            		this.EditItem(null);
            	}
            }
            );
            
            #line default
            #line hidden
            return;
            case 8:
            this.subtitleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.linkBorder = ((System.Windows.Controls.Border)(target));
            
            #line 46 "..\..\..\Morph.CS\Controls\Boards\BoardsSection.xaml"
            this.linkBorder.MouseDown += new System.Windows.Input.MouseButtonEventHandler(
            (object y, MouseButtonEventArgs @as)=> {
            	// There is no edit-mode check here, but EditItem returns unless edit mode is on,
            	// so link presses do nothing outside edit mode.
            	this.EditItem(this.GetViewModel().fih());
            }
            );
            
            #line default
            #line hidden
            return;
            case 10:
            this.linkText = ((EllipsisTextBlock)(target));
            return;
            }
            this.contentLoaded = true;
            #pragma warning restore 436
        }
    }
}
