namespace Views {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Commands;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    
    
    internal abstract class CommandListControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private Morph.CSContracts.Catalog.CatalogItem catalogItem;
        
        private System.EventHandler commandsChanged;
        
        internal System.Windows.Controls.TextBlock emptyText;
        
        internal System.Windows.Controls.HeaderedItemsControl commandList;
        
        internal System.Windows.Controls.TextBlock headerText;
        
        internal Morph.Controls.ImageButton removeButton;
        
        internal ActionButton2 descriptionControl;
        
        private bool contentLoaded;

        protected abstract System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase> GetCommands();

        protected abstract Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase CreateCommand();

        protected abstract void OnCommandAdded(Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command);

        protected abstract void OnCommandRemoved(Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command);

        protected abstract void SetCommands(System.Collections.Generic.IEnumerable<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase> commands);

        protected abstract string GetHeaderText();

        protected abstract string GetDescriptionText();

        protected abstract string GetEmptyText();
        
        public CommandListControl() {
            this.InitializeComponent();
            this.descriptionControl.Text = this.GetDescriptionText();
            this.emptyText.Text = this.GetEmptyText();
            this.headerText.Text = this.GetHeaderText();
            this.SetItems(new ObservableCollection<CommandItem>());
        }
        
        private void UpdateControls() {
            WpfUtil.SetVisibility(CollectionUtil.IsListNullOrEmpty(this.GetItems()), this.emptyText);
            WpfUtil.SetVisibility(!(CollectionUtil.IsListNullOrEmpty(this.GetItems())), this.commandList);
            WpfUtil.EnableControls((this.GetItems().Count > 1), this.removeButton);
        }
        
        private void OnRemoveCommandClick(object sender, RoutedEventArgs e) {
            ImageButton button = ((ImageButton)(sender));
            this.RemoveCommand(((CommandItem)(button.Tag)));
        }
        
        private void OnAddCommandClick(object sender, RoutedEventArgs e) {
            this.AddCommand();
        }
        
        private void OnEditCommandClick(object sender, RoutedEventArgs e) {
            ImageButton button = ((ImageButton)(sender));
            this.EditCommand(((CommandItem)(button.Tag)));
        }
        
        private void OnSaveClick(object sender, RoutedEventArgs e) {
            this.ConfirmAndSaveCommands();
        }
        
        private bool ConfirmAndSaveCommands() {
            if (ListValidator<CommandItem>.ConfirmIfEmpty(this.GetItems(), "This trigger does not have any commands assigned. Are you sure you want to save the trigger?", null, "No commands have been defined", null, null, Window.GetWindow(this))) {
                this.SetCommands(this.GetItems().Select(CommandListControl.DelegateCache.selectCommandFunc ?? (CommandListControl.DelegateCache.selectCommandFunc = new System.Func<CommandItem, Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase>(CommandListControl.DelegateCache.Instance.GetCommand))));
                return true;
            }
            return false;
        }
        
        private void AddCommand() {
            CatalogItemCommandBase command = this.CreateCommand();
            if (ConfirmDialog.Edit(this.GetCatalogItem(), command, true, Window.GetWindow(this))) {
                this.OnCommandAdded(command);
                CommandItem item = new CommandItem(command);
                this.GetItems().Add(item);
                WpfUtil.ScrollToItem(this.commandList, item);
                this.UpdateControls();
                this.OnCommandsChanged();
            }
        }
        
        private void EditCommand(CommandItem item) {
            if (ConfirmDialog.Edit(this.GetCatalogItem(), item.Command, false, Window.GetWindow(this))) {
                item.Refresh();
                this.OnCommandsChanged();
            }
            this.UpdateControls();
        }
        
        private void RemoveCommand(CommandItem item) {
            this.OnCommandRemoved(item.Command);
            this.GetItems().Remove(item);
            this.UpdateControls();
            this.OnCommandsChanged();
        }
        
        public System.Collections.ObjectModel.ObservableCollection<CommandItem> GetItems() {
            return (this.commandList.ItemsSource as System.Collections.ObjectModel.ObservableCollection<CommandItem>);
        }
        
        public void SetItems(System.Collections.ObjectModel.ObservableCollection<CommandItem> items) {
            this.commandList.ItemsSource = items;
            this.UpdateControls();
        }
        
        public Morph.CSContracts.Catalog.CatalogItem GetCatalogItem() {
            return this.catalogItem;
        }
        
        public void SetCatalogItem(Morph.CSContracts.Catalog.CatalogItem item) {
            this.catalogItem = item;
            this.SetItems(((this.catalogItem != null) 
                        ? new System.Collections.ObjectModel.ObservableCollection<CommandItem>(this.GetCommands().Select(CommandListControl.DelegateCache.wrapItemFunc ?? (CommandListControl.DelegateCache.wrapItemFunc = new System.Func<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase, CommandItem>(CommandListControl.DelegateCache.Instance.WrapCommand)))) 
                        : new System.Collections.ObjectModel.ObservableCollection<CommandItem>()));
        }
        
        public event System.EventHandler CommandsChanged {
            add {
                System.EventHandler current = this.commandsChanged;
                System.EventHandler previous;
                do {
                    previous = current;
                    System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.commandsChanged, combined, previous);
                }
                while ((current != previous));
            }
            remove {
                System.EventHandler current = this.commandsChanged;
                System.EventHandler previous;
                do {
                    previous = current;
                    System.EventHandler combined = ((System.EventHandler)(System.Delegate.Remove(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.commandsChanged, combined, previous);
                }
                while ((current != previous));
            }
        }
        
        protected virtual void OnCommandsChanged(System.EventArgs e) {
            if ((this.commandsChanged != null)) {
                this.commandsChanged(this, e);
            }
        }
        
        protected virtual void OnCommandsChanged() {
            this.OnCommandsChanged(EventArgs.Empty);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/Morph;component/Views/CommandListControl.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate LoadDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.emptyText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.commandList = ((System.Windows.Controls.HeaderedItemsControl)(target));
                return;
            case 3:
                this.headerText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 4:
                this.removeButton = ((Morph.Controls.ImageButton)(target));
                return;
            case 5:
                this.descriptionControl = ((ActionButton2)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
        
        [System.Serializable()]
        private sealed class DelegateCache {
            
            public static readonly CommandListControl.DelegateCache Instance = new CommandListControl.DelegateCache();
            
            public static System.Func<CommandItem, Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase> selectCommandFunc;
            
            public static System.Func<Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase, CommandItem> wrapItemFunc;
            
            internal Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase GetCommand(CommandItem item) {
                return item.Command;
            }
            
            internal CommandItem WrapCommand(Morph.CSContracts.Catalog.Commands.CatalogItemCommandBase command) {
                return new CommandItem(command);
            }
        }
    }
}
