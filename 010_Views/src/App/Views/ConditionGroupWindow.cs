namespace App.Views {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Morph.CSContracts.Conditions;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// ConditionGroupWindow
    /// </summary>
    internal sealed class ConditionGroupWindow : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        private Morph.CSContracts.Conditions.ConditionTree conditionTree;
        
        private Morph.CSContracts.Conditions.ConditionGroup selectedGroup;
        
        private Morph.CSContracts.Conditions.ConditionGroupType groupType;
        
        private List<ConditionGroup> groups;
        
        internal System.Windows.Controls.RowDefinition groupListRow;
        
        internal OptionComboBox groupTypeCombo;
        
        internal System.Windows.Controls.Border groupListBorder;
        
        internal OptionComboBox groupListCombo;
        
        internal System.Windows.Controls.Button cancelButton;
        
        internal System.Windows.Controls.Button okButton;
        
        private bool contentLoaded;
        
        public ConditionGroupWindow(Morph.CSContracts.Conditions.ConditionTree tree, Morph.CSContracts.Conditions.ConditionGroup group) {
            this.SetConditionTree(tree);
            this.SetSelectedGroup(group);
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        
        public Morph.CSContracts.Conditions.ConditionTree GetConditionTree() {
            return this.conditionTree;
        }
        
        public void SetConditionTree(Morph.CSContracts.Conditions.ConditionTree value) {
            this.conditionTree = value;
        }
        
        public Morph.CSContracts.Conditions.ConditionGroup GetSelectedGroup() {
            return this.selectedGroup;
        }
        
        public void SetSelectedGroup(Morph.CSContracts.Conditions.ConditionGroup value) {
            this.selectedGroup = value;
        }
        
        public Morph.CSContracts.Conditions.ConditionGroupType GetGroupType() {
            return this.groupType;
        }
        
        public void SetGroupType(Morph.CSContracts.Conditions.ConditionGroupType value) {
            this.groupType = value;
        }
        
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
	    try {
                 this.LoadGroups();
                 if (CollectionUtil.IsListNullOrEmpty(this.groups)) {
                     this.ResizeMode = System.Windows.ResizeMode.NoResize;
                     this.Height = 155;
                     this.MinHeight = this.Height;
                 }
                 else {
                     this.SizeToContent = System.Windows.SizeToContent.Manual;
                     this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                 }
            }
            catch (Exception  ex) {
                this.OnError(ex, null);
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            //  Do not let the user maximize the window
            WpfUtil.RemoveWindowMinimizeButton((System.Windows.Window)(this));
            WpfUtil.RemoveWindowMaximizeButton((System.Windows.Window)(this));
            this.UpdateGroupListEnabled();
        }
        
        private void LoadGroups() {
            this.groups = this.GetConditionTree().GetAllGroups();
            if ((this.GetSelectedGroup() != null)) {
                this.groups = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Except(this.groups, new ConditionGroup[] {
                                this.GetSelectedGroup()}));
            }
            WpfUtil.SetVisibility((CollectionUtil.IsListNullOrEmpty(this.groups) == false), new System.Windows.UIElement[] {
                        this.groupListBorder});
	    if ((CollectionUtil.IsListNullOrEmpty(this.groups) == false)) {
                this.groupTypeCombo.DataStr = StringResources.GetString(1620344225);
                this.groupListCombo.SetItems(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.groups, (group) => group.DisplayName)));
            }
            else {
                this.groupListRow.Height = new System.Windows.GridLength(0);
                this.groupTypeCombo.DataStr = StringResources.GetString(1620344077);
                WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                            this.groupListBorder});
            }
        }
        
        private void UpdateGroupListEnabled() {
            this.groupListCombo.IsEnabled = (this.groupTypeCombo.SelectedIndex == (this.groupTypeCombo.GetItems().Length - 1));
        }
        
        private void OnGroupTypeChanged(object sender, Morph.CSContracts.StringEventArgs args) {
            this.UpdateGroupListEnabled();
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args) {
            try {
                this.ApplySelection();
            }
            catch (Exception  ex) {
                this.OnError(ex, null);
            }
        }
        
        private void ApplySelection() {
            if (((this.groupTypeCombo.SelectedIndex == (this.groupTypeCombo.GetItems().Length - 1)) 
                        && (CollectionUtil.IsListNullOrEmpty(this.groups) == false))) {
                this.SetSelectedGroup(this.groups[this.groupListCombo.SelectedIndex]);
            }
            else {
                this.SetSelectedGroup(null);
                this.SetGroupType((this.groupTypeCombo.SelectedIndex == 0) 
                            ? ConditionGroupType.And 
                            : ConditionGroupType.Or);
            }
            this.DialogResult = true;
        }
        
        /// <returns>True if a group is chosen.  Otherwise returns false if the user hits Cancel.</returns>
        public static bool Edit(Morph.CSContracts.Conditions.ConditionTree tree, ref Morph.CSContracts.Conditions.ConditionGroup group, out Morph.CSContracts.Conditions.ConditionGroupType type, System.Windows.Window owner) {
            ConditionGroupWindow window = new ConditionGroupWindow(tree, group);
            window.Owner = owner;
            type = ConditionGroupType.And;
            bool result = window.ShowDialog().Value;
            if (result) {
                group = window.GetSelectedGroup();
                type = window.GetGroupType();
            }
            return result;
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
            System.Uri resourceLocater = new System.Uri(StringResources.GetString(1620344514), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.groupListRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 2:
            this.groupTypeCombo = ((OptionComboBox)(target));
            this.groupTypeCombo.SelectedIndexChanged += new Morph.CSContracts.StringEventHandler(this.OnGroupTypeChanged);
            return;
            case 3:
            this.groupListBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 4:
            this.groupListCombo = ((OptionComboBox)(target));
            return;
            case 5:
            this.cancelButton = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.okButton = ((System.Windows.Controls.Button)(target));
            
            this.okButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
            
            return;
            }
            this.contentLoaded = true;
        }
    }
}
