namespace Views {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    
    
    internal sealed class SingleValueEntryControl : UserControl, System.Windows.Markup.IComponentConnector {
        
        private SelectionModel selection;
        
        private StringEventHandler submitted;
        
        internal dje_zASBKYN4EMSD2ULEEJGWCNDRU4TXF3FPY4Q_ejd SelectionList;
        
        internal NameTextBox EntryTextBox;
        
        internal System.Windows.Controls.TextBlock CountTextBlock;
        
        private bool contentLoaded;
        
        public SingleValueEntryControl() {
            this.InitializeComponent();
        }
        
        public void UpdateDisplay() {
            this.EntryTextBox.Text = ((this.GetSelection().aekq().Count == 1) ? this.GetSelection().aekm() : string.Empty);
            this.SelectionList.wez();
            if ((this.GetSelection().aekq().Count > 1)) {
                this.CountTextBlock.Text = string.Format(global::ResourceStrings.hzz(-1197727049), this.GetSelection().aekq().Count);
            }
            this.UpdateVisibility();
        }
        
        private void dje_zLDLHUC5M5TPMT8NXQ2TNW_ejd(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == Key.Return)) {
                this.RaiseSubmitted(this.EntryTextBox.Text.Trim());
                e.Handled = true;
            }
        }
        
        private void dje_zKMHRUVMZPVPVV9DSWPB6R_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.RaiseSubmitted(this.EntryTextBox.Text.Trim());
        }
        
        private void UpdateVisibility() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.GetSelection().aekq().Count == 1), this.EntryTextBox);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.GetSelection().aekq().Count > 1), this.CountTextBlock);
        }
        
        public SelectionModel GetSelection() {
            return this.selection;
        }
        
        public void SetSelection(SelectionModel value) {
            this.selection = value;
            this.SelectionList.wfc(value);
        }
        
        /// <summary>
        /// Raised when the user submits the entered value.
        /// </summary>
        public event StringEventHandler Submitted {
            add {
                StringEventHandler current = this.submitted;
                StringEventHandler original;
                do {
                    original = current;
                    StringEventHandler combined = ((StringEventHandler)(System.Delegate.Combine(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.submitted, combined, original);
                } while ((current != original));
            }
            remove {
                StringEventHandler current = this.submitted;
                StringEventHandler original;
                do {
                    original = current;
                    StringEventHandler combined = ((StringEventHandler)(System.Delegate.Remove(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.submitted, combined, original);
                } while ((current != original));
            }
        }
        
        protected void RaiseSubmitted(StringEventArgs e) {
            StringEventHandler handler = this.submitted;
            if ((handler != null)) {
                handler(this, e);
            }
        }
        
        protected void RaiseSubmitted(string value) {
            this.RaiseSubmitted(new StringEventArgs(value));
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
            System.Uri resourceLocater = new System.Uri(global::ResourceStrings.hzz(-1197727060), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.SelectionList = ((dje_zASBKYN4EMSD2ULEEJGWCNDRU4TXF3FPY4Q_ejd)(target));
                return;
            case 2:
                this.EntryTextBox = ((NameTextBox)(target));
                return;
            case 3:
                this.CountTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
