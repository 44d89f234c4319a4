using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace App {
    internal sealed class CatalogItemsView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal System.Windows.Controls.ItemsControl ItemsHost;
        
        internal System.Windows.Controls.TextBlock EmptyMessage;

        private bool _contentLoaded;

        public CatalogItemsView()
        {
            this.InitializeComponent();

            ViewUnloadedViews();
            this.ItemsHost.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (this.ItemsHost.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (object o in this.ItemsHost.Items)
                {
                    ItemLabel summaryText = WpfUtil.FindItemControl<ItemLabel>(this.ItemsHost, o, "DynamicCatalogResultSummary", true);
                    CatalogEntry entry = (CatalogEntry)summaryText.Tag;

                    if (CatalogResultBase.IsWorkflow(entry.GetItem().ResultType))
                    {
                        summaryText.Text = "When invoked, will execute this workflow, named\r\n('<UsingCatalogDynamicFunction>')";
                        summaryText.ToolTip = "A 'Workflow' Catalog Result Type will record that a shared workflow is executed at the time a command is executed and the workflow's completion time, success or failure will be recorded. It will not be evaluated for display purposes.";
                    }
                    else if (CatalogResultBase.IsRemoteFolder(entry.GetItem().ResultType))
                    {
                        summaryText.Text = "When invoked, will access the listing of files and folders in this remote location folder\r\n('<UsingCatalogDynamicFunction>')";
                        summaryText.ToolTip = "A 'List Remote Folder' Catalog Result Type will record that a folder on a remote network or computer will be listed at the time a command is executed. It will attempt to access that remote file system network path and list out all documents, files and folders in the remote resource. It will not be evaluated for display purposes.";
                    }

                    FrameworkElement results = WpfUtil.FindItemControl<MenuItem>(this.ItemsHost, o, "ViewResults", true);
                    WpfUtil.SetVisibility((entry.GetItem().ResultType == default(CatalogResultType)), results);

                    FrameworkElement project = WpfUtil.FindItemControl<MenuItem>(this.ItemsHost, o, "PopulateProject", false);
                    WpfUtil.SetVisibility(CatalogResultBase.HasProject(entry.GetItem().ResultType), project);
                }
            }
        }

        public void RefreshItems()
        {
            WpfUtil.RefreshItemsControl(this.ItemsHost);
        }

        public List<CatalogEntry> GetItems()
        {
            return this.ItemsHost.ItemsSource as List<CatalogEntry>;
        }

        public void SetItems(List<CatalogEntry> value)
        {
            this.ItemsHost.ItemsSource = value;
            ViewUnloadedViews();
        }

        private bool HasItems()
        {
            return !(CollectionUtil.IsListNullOrEmpty(GetItems()));
        }

        private void ViewUnloadedViews()
        {
           Morph.CSContracts.Util.WpfUtil.SetVisibility(HasItems(), this.ItemsHost);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!(HasItems()), this.EmptyMessage);
        }

        private CatalogEntry GetEntry(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return null;

            return element.Tag as CatalogEntry;
        }

        private void RenameItem_Click(object sender, RoutedEventArgs e)
        {
            CatalogEntry d = this.GetEntry(sender);
            RaiseItemRenameRequested(d.GetItem());
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            CatalogEntry d = this.GetEntry(sender);
            RaiseItemDeleteRequested(d.GetItem());
        }

        private void MoveItem_Click(object sender, RoutedEventArgs e)
        {
            CatalogEntry d = this.GetEntry(sender);
            RaiseItemMoveRequested(d.GetItem());
        }

        private void CopyItem_Click(object sender, RoutedEventArgs e)
        {
            CatalogEntry d = this.GetEntry(sender);
            RaiseItemCopyRequested(d.GetItem());
        }

        private void Grid_Sever_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.StackPanel serverInformation = (System.Windows.Controls.StackPanel)(LogicalTreeHelper.FindLogicalNode(((System.Windows.Controls.Grid)(sender)), "ServerInfo"));
            WpfUtil.SetVisibility(true, serverInformation);
        }

        private void Grid_Sever_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.StackPanel serverInformation = (System.Windows.Controls.StackPanel)(LogicalTreeHelper.FindLogicalNode(((System.Windows.Controls.Grid)(sender)), "ServerInfo"));
            WpfUtil.SetVisibility(false, serverInformation);
        }

        private void Grid_Server_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectItem(sender);
        }

        private void SelectItem(object sender)
        {
            CatalogEntry d = this.GetEntry(sender);
            RaiseItemSelected(d.GetItem());
        }

        public KeyValuePair<string, string>[] ToParameterPairs(ParameterBase[] parameters )
        {
            if (!CollectionUtil.IsListNullOrEmpty(parameters))
                return parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)).ToArray();
            return null;
        }


        public event ObjectEventHandler<CatalogItem> ItemSelected;
        public event ObjectEventHandler<CatalogItem> ItemOpenRequested;
        public event ObjectEventHandler<CatalogItem> ItemRenameRequested;
        public event ObjectEventHandler<CatalogItem> ItemDeleteRequested;
        public event ObjectEventHandler<CatalogItem> ItemMoveRequested;
        public event ObjectEventHandler<CatalogItem> ItemCopyRequested;
        public event ObjectEventHandler<CatalogItem> ItemDeleteConfirmed;

        protected void RaiseItemSelected(ObjectEventArgs<CatalogItem> e)
        {
            ItemSelected?.Invoke(this, e);
        }

        protected void RaiseItemSelected(CatalogItem item)
        {
            RaiseItemSelected(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemOpenRequested(ObjectEventArgs<CatalogItem> e)
        {
            ItemOpenRequested?.Invoke(this, e);
        }

        protected void RaiseItemOpenRequested(CatalogItem item)
        {
            RaiseItemOpenRequested(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemRenameRequested(ObjectEventArgs<CatalogItem> e)
        {
            ItemRenameRequested?.Invoke(this, e);
        }

        protected void RaiseItemRenameRequested(CatalogItem item)
        {
            RaiseItemRenameRequested(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemDeleteRequested(ObjectEventArgs<CatalogItem> e)
        {
            ItemDeleteRequested?.Invoke(this, e);
        }

        protected void RaiseItemDeleteRequested(CatalogItem item)
        {
            RaiseItemDeleteRequested(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemMoveRequested(ObjectEventArgs<CatalogItem> e)
        {
            ItemMoveRequested?.Invoke(this, e);
        }

        protected void RaiseItemMoveRequested(CatalogItem item)
        {
            RaiseItemMoveRequested(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemCopyRequested(ObjectEventArgs<CatalogItem> e)
        {
            ItemCopyRequested?.Invoke(this, e);
        }

        protected void RaiseItemCopyRequested(CatalogItem item)
        {
            RaiseItemCopyRequested(new ObjectEventArgs<CatalogItem>(item));
        }

        protected void RaiseItemDeleteConfirmed(ObjectEventArgs<CatalogItem> e)
        {
            ItemDeleteConfirmed?.Invoke(this, e);
        }

        protected void RaiseItemDeleteConfirmed(CatalogItem item)
        {
            RaiseItemDeleteConfirmed(new ObjectEventArgs<CatalogItem>(item));
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Server.Sdk;component/catalog/gui/view/catalogview.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ItemsHost = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 8:
            this.EmptyMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Grid_Sever_MouseEnter);
            ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Grid_Sever_MouseLeave);
            ((System.Windows.Controls.Grid)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_Server_MouseLeftButtonDown);
                break;
            case 3:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RenameItem_Click);
                break;
            case 4:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteItem_Click);
                break;
            case 5:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MoveItem_Click);
                break;
            case 6:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CopyItem_Click);
                break;
            case 7:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(
                (s,e) =>
                {
                    CatalogEntry d = this.GetEntry(s);
                    if (DialogHelper.ShowWarningMessageWithYesNoButtons(string.Format("Are you sure you want to delete the Catalog Result named: '{0}'?", d.Name), this))
                        RaiseItemDeleteConfirmed(d.GetItem());
                }
                );
                break;
            }
        }
    }
}
