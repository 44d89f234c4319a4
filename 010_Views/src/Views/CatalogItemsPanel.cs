using System.Linq;

namespace Views;
internal sealed class CatalogItemsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
{
    private CatalogItemViewModel selectedItem;
        private System.Windows.Controls.ContextMenu contextMenu;
        private System.Windows.Controls.MenuItem openMenuItem;
        private System.Windows.Controls.MenuItem editMenuItem;
        private System.Windows.Controls.MenuItem copyMenuItem;
        private System.Windows.Controls.MenuItem moveMenuItem;
        private System.Windows.Controls.MenuItem exportMenuItem;
        private System.Windows.Controls.MenuItem deleteMenuItem;
        internal System.Windows.Controls.ItemsControl itemsList;
        internal System.Windows.Controls.TextBlock emptyMessage;
        private bool contentLoaded;

        public ShortcutManager commandBinder = new ShortcutManager();

        public CatalogItemsPanel()
        {
            InitializeComponent();
            FindMenuItems();
            UpdateVisibility();
        }

        protected override void OnInitialized(System.EventArgs b)
        {
            base.OnInitialized(b);
            itemsList.ItemTemplateSelector = new TemplateSelector((System.Windows.DataTemplate)FindResource(ResourceStrings.ResolveString(548658895)), (System.Windows.DataTemplate)FindResource(ResourceStrings.ResolveString(548658939)), (System.Windows.DataTemplate)FindResource(ResourceStrings.ResolveString(548658918)), (System.Windows.DataTemplate)FindResource(ResourceStrings.ResolveString(548658834)));
        }

        private void OnLoaded(object b, System.EventArgs d)
        {
            SetupCommands();
        }

        private void OnUnloaded(object b, System.Windows.RoutedEventArgs d)
        {
            commandBinder.Clear3();
        }

        private void SetupCommands()
        {
            commandBinder.Reset();

            commandBinder.Register(ResourceStrings.ResolveString(548663685),
            openMenuItem, null);

            commandBinder.Register(ResourceStrings.ResolveString(548658876),
            editMenuItem, null);

            commandBinder.Register(ResourceStrings.ResolveString(548658857),
            copyMenuItem, null);

            commandBinder.Register(ResourceStrings.ResolveString(548658775),
            moveMenuItem, null);

            commandBinder.Register(ResourceStrings.ResolveString(548658757),
            exportMenuItem, null);

            commandBinder.Register(ResourceStrings.ResolveString(548658810),
            deleteMenuItem, null);

            commandBinder.SetHostElement(this);

            commandBinder.AddDiagramRequestedHandler(new CanExecuteHandler(OnCanExecute));
            commandBinder.AddDependencyRequestedHandler(new CommandIsVisibleHandler(OnIsVisible));
            commandBinder.AddTriggeredHandler(new CommandExecutedHandler((sender, args) =>
            {
                string name = args.GetName();
                if (name == ResourceStrings.ResolveString(548663685))
                {
                    OpenSelected();
                }
                else if (name == ResourceStrings.ResolveString(548658876))
                {
                    EditSelected();
                }
                else if (name == ResourceStrings.ResolveString(548658857))
                {
                    CopySelected();
                }
                else if (name == ResourceStrings.ResolveString(548658775))
                {
                    MoveSelected();
                }
                else if (name == ResourceStrings.ResolveString(548658757))
                {
                    ExportSelected();
                }
                else if (name == ResourceStrings.ResolveString(548658810))
                {
                    DeleteSelected();
                }
            }));

            RefreshCommands();
        }

        public void RefreshCommands()
        {
            commandBinder.RequestAll();
        }

        private void OnCanExecute(object b, StatusEventArgs d)
        {
            string name = d.GetMessage();
            if (name == ResourceStrings.ResolveString(548663685))
            {
                d.SetIsHandled(true);
            }
            else if (name == ResourceStrings.ResolveString(548658876))
            {
                d.SetIsHandled(selectedItem?.IsPreviewable() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658857))
            {
                d.SetIsHandled(selectedItem?.HasProject() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658775))
            {
                d.SetIsHandled(selectedItem?.IsCrossTable() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658757))
            {
                d.SetIsHandled(true);
            }
            else if (name == ResourceStrings.ResolveString(548658810))
            {
                d.SetIsHandled(true);
            }
        }

        private void OnIsVisible(object b, MessageEventArgs2 d)
        {
            string name = d.GetMessage();
            if (name == ResourceStrings.ResolveString(548663685))
            {
                d.SetProceed(true);
            }
            else if (name == ResourceStrings.ResolveString(548658876))
            {
                d.SetProceed(selectedItem?.IsPreviewable() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658857))
            {
                d.SetProceed(selectedItem?.HasProject() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658775))
            {
                d.SetProceed(selectedItem?.IsCrossTable() ?? false);
            }
            else if (name == ResourceStrings.ResolveString(548658757))
            {
                d.SetProceed(true);
            }
            else if (name == ResourceStrings.ResolveString(548658810))
            {
                d.SetProceed(true);
            }
        }

        private void FindMenuItems()
        {
            contextMenu = (System.Windows.Controls.ContextMenu)FindResource(ResourceStrings.ResolveString(548658797));
            openMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658717));
            editMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658703));
            copyMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658749));
            moveMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658728));
            exportMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658643));
            deleteMenuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(contextMenu, ResourceStrings.ResolveString(548658629));
        }

        private void OnContextMenuOpened(object b, System.Windows.RoutedEventArgs d)
        {
            var e = (System.Windows.Controls.ContextMenu)b;
            selectedItem = (CatalogItemViewModel)e.DataContext;
            RefreshCommands();
        }

        public System.Collections.Generic.List<CatalogItemViewModel> GetItems()
        {
            return (itemsList.ItemsSource as System.Collections.Generic.List<CatalogItemViewModel>);
        }

        public void SetItems(System.Collections.Generic.List<CatalogItemViewModel> b)
        {
            itemsList.ItemsSource = b;
            UpdateVisibility();
        }

        private bool HasItems()
        {
            return (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(GetItems()) == false);
        }

        private void UpdateVisibility()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(HasItems(), itemsList);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((HasItems() == false), emptyMessage);
        }

        private static CatalogItemViewModel GetItemFromSender(object b)
        {
            var d = (b as System.Windows.FrameworkElement);
            if ((d == null))
            {
                return null;
            }

            return (d.Tag as CatalogItemViewModel);
        }

        private void OpenSelected()
        {
            if ((selectedItem != null))
            {
                RaiseItemOpen(selectedItem.GetCatalogItem());
            }
        }

        private void EditSelected()
        {
            if ((selectedItem != null))
            {
                RaiseItemEdit(selectedItem.GetCatalogItem());
            }
        }

        private void CopySelected()
        {
            if ((selectedItem != null))
            {
                RaiseItemCopy(selectedItem.GetCatalogItem());
            }
        }

        private void MoveSelected()
        {
            if ((selectedItem != null))
            {
                RaiseItemMove(selectedItem.GetCatalogItem());
            }
        }

        private void ExportSelected()
        {
            if ((selectedItem != null))
            {
                RaiseItemExport(selectedItem.GetCatalogItem());
            }
        }

        private void DeleteSelected()
        {
            if ((selectedItem != null) && MessageDialogs.ConfirmYesNo(string.Format(ResourceStrings.ResolveString(548658677), selectedItem.Name), this))
            {
                RaiseItemDelete(selectedItem.GetCatalogItem());
            }
        }

        private void OnItemMouseEnter(object b, System.Windows.Input.MouseEventArgs d)
        {
            var e = (System.Windows.Controls.StackPanel)System.Windows.LogicalTreeHelper.FindLogicalNode((System.Windows.Controls.Grid)(b), ResourceStrings.ResolveString(548658564));
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, e);
        }

        private void OnItemMouseLeave(object b, System.Windows.Input.MouseEventArgs d)
        {
            var e = (System.Windows.Controls.StackPanel)System.Windows.LogicalTreeHelper.FindLogicalNode((System.Windows.Controls.Grid)(b), ResourceStrings.ResolveString(548658564));
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, e);
        }

        private void OnDescriptionMouseEnter(object b, System.Windows.Input.MouseEventArgs d)
        {
            var e = (b as System.Windows.Controls.Grid);
            if ((e != null))
            {
                var r = (e.Tag as CatalogItemViewModel);
                if ((r != null))
                {
                    if ((string.IsNullOrEmpty(r.Description) == false))
                    {
                        var s = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658611));
                        var t = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658596));
                        var v = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658518));
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, v);
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, s);
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, t);
                    }

                }

            }

        }

        private void OnDescriptionMouseLeave(object b, System.Windows.Input.MouseEventArgs d)
        {
            var e = (b as System.Windows.Controls.Grid);
            if ((e != null))
            {
                var r = (e.Tag as CatalogItemViewModel);
                if ((r != null))
                {
                    if ((string.IsNullOrEmpty(r.Description) == false))
                    {
                        var s = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658611));
                        var t = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658596));
                        var v = (System.Windows.Controls.TextBlock)System.Windows.LogicalTreeHelper.FindLogicalNode(e, ResourceStrings.ResolveString(548658518));
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, v);
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, s);
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, t);
                    }

                }

            }

        }

        private void OnItemActivateClick(object b, System.Windows.RoutedEventArgs d)
        {
            ActivateItem(b);
        }

        private void OnItemSelectClick(object b, System.Windows.RoutedEventArgs d)
        {
            SelectItem(b);
        }

        private void SelectItem(object b)
        {
            var d = GetItemFromSender(b);
            RaiseItemSelected(d.GetCatalogItem());
        }

        private void ActivateItem(object b)
        {
            var d = GetItemFromSender(b);
            RaiseItemActivated(d.GetCatalogItem());
        }

        public static System.Collections.Generic.KeyValuePair<string, string>[] ToNameValuePairs(Morph.CSContracts.Parameters.ParameterBase[] b)
        {
            if ((Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(b) == false))
            {
                return b.Select((p) => new System.Collections.Generic.KeyValuePair<string, string>(p.Name, p.Value)).ToArray();
            }

            return null;
        }

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemSelected;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemActivated;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemOpenRequested;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemEditRequested;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemCopyRequested;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemMoveRequested;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemExportRequested;

        public event Morph.CSContracts.ObjectEventHandler<Morph.CSContracts.Catalog.CatalogItem> ItemDeleteRequested;

        protected void RaiseItemSelected(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemSelected?.Invoke(this, b);
        }

        protected void RaiseItemSelected(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemSelected(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemActivated(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemActivated?.Invoke(this, b);
        }

        protected void RaiseItemActivated(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemActivated(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemOpen(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemOpenRequested?.Invoke(this, b);
        }

        protected void RaiseItemOpen(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemOpen(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemEdit(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemEditRequested?.Invoke(this, b);
        }

        protected void RaiseItemEdit(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemEdit(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemCopy(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemCopyRequested?.Invoke(this, b);
        }

        protected void RaiseItemCopy(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemCopy(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemMove(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemMoveRequested?.Invoke(this, b);
        }

        protected void RaiseItemMove(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemMove(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemExport(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemExportRequested?.Invoke(this, b);
        }

        protected void RaiseItemExport(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemExport(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        protected void RaiseItemDelete(Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem> b)
        {
            ItemDeleteRequested?.Invoke(this, b);
        }

        protected void RaiseItemDelete(Morph.CSContracts.Catalog.CatalogItem b)
        {
            RaiseItemDelete(new Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogItem>(b));
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            System.Uri b = new System.Uri(ResourceStrings.ResolveString(548658498), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, b);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int b, object d)
        {
            switch (b)
            {
                case 1:
                    ((CatalogItemsPanel)(d)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
                    ((CatalogItemsPanel)(d)).Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
                    return;
                case 2:
                    ((System.Windows.Controls.ContextMenu)(d)).Opened += new System.Windows.RoutedEventHandler(this.OnContextMenuOpened);
                    return;
                case 6:
                    this.itemsList = ((System.Windows.Controls.ItemsControl)(d));
                    return;
                case 7:
                    this.emptyMessage = ((System.Windows.Controls.TextBlock)(d));
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int b, object d)
        {
            switch (b)
            {
                case 3:
                    ((System.Windows.Controls.Grid)(d)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnItemMouseEnter);
                    ((System.Windows.Controls.Grid)(d)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnItemMouseLeave);
                    ((System.Windows.Controls.Grid)(d)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler((object e, System.Windows.Input.MouseButtonEventArgs r) =>
                    {
                        SelectItem(e);
                    });
                    return;
                case 4:
                    ((System.Windows.Controls.Grid)(d)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDescriptionMouseEnter);
                    ((System.Windows.Controls.Grid)(d)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDescriptionMouseLeave);
                    return;
                case 5:
                    ((System.Windows.Controls.Grid)(d)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDescriptionMouseEnter);
                    ((System.Windows.Controls.Grid)(d)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDescriptionMouseLeave);
                    return;
            }
        }
}
