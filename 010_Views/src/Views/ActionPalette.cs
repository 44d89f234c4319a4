namespace Views {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Actions;
    using static Morph.Global;
    using Morph.Wpf.Common.Utils;
    
    
    internal sealed class ActionPalette : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private bool itemsLoaded = false;
        
        internal ScrollHost titleControl;
        
        internal System.Windows.Controls.WrapPanel itemPanel;
        
        internal System.Windows.Controls.Button addActionButton;
        
        private bool contentLoaded;
        
        public ActionPalette() {
            this.InitializeComponent();
        }
        
        public bool IsLoaded() {
            return this.itemsLoaded;
        }
        
        private void SetLoaded(bool value) {
            this.itemsLoaded = value;
        }
        
        public void LoadItems(System.Collections.Generic.List<WorkItem> items) {
            IconListItem listItem;
            foreach (WorkItem item in items) {
                System.Windows.Media.ImageSource image = item.Image;
                string displayName = item.DisplayName;
                string miniHelp = item.MiniHelp;
                double? width = ((double?)(350));
                System.Nullable<System.Windows.Thickness> margin = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(0, 5, 0, 0));
                System.Nullable<System.Windows.Thickness> padding = new System.Nullable<System.Windows.Thickness>(new System.Windows.Thickness(3));
                object tag = item;
                System.Windows.RoutedEventHandler clickHandler = new System.Windows.RoutedEventHandler(this.OnItemClick);
                listItem = ControlFactory.CreateIconListItem(image, displayName, miniHelp, width, null, margin, padding, HorizontalAlignment.Left, VerticalAlignment.Center, tag, clickHandler);
                this.itemPanel.Children.Insert((this.itemPanel.Children.Count - 1), listItem);
            }
            this.SetLoaded(true);
        }
        
        private void OnItemClick(object sender, RoutedEventArgs e) {
            Morph.Global.WorkflowAppControl.HideStartScreen(true);
            WorkItem item = ((WorkItem)(((Button)(sender)).Tag));
            ActionBase action = ((ActionBase)(System.Activator.CreateInstance(item.GetActionType())));
            action.AutoStatus = ActionImages.GetAutoStatus(item);
            Morph.Global.WorkArea.AddTableToSelectedWorkspace(action, new System.Nullable<System.Windows.Point>(ActionIcons.GetNewActionLocation(Morph.Global.WorkArea.SelectedWorkspace, null)), null, true, false, null);
        }
        
        private void OnAddActionClick(object sender, RoutedEventArgs e) {
            Morph.Global.WorkArea.AddAction(true, "builtinformmsg", ResourceStrings.Get(-1197707990));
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
            System.Uri resourceLocator = new System.Uri("/Morph;component/Views/ActionPalette.xaml", System.UriKind.Relative);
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
                this.titleControl = ((ScrollHost)(target));
                return;
            case 2:
                this.itemPanel = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 3:
                this.addActionButton = ((System.Windows.Controls.Button)(target));
                this.addActionButton.Click += new System.Windows.RoutedEventHandler(this.OnAddActionClick);
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
