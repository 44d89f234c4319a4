/*
 * Runs a modal, resizable window that steps through the items returned by
 * QuickTutorialManager.GetSteps(), listed in a combo box and shown one at a time by a
 * TutorialStepPresenter. The previous and next buttons and the Left and Right arrow keys only move
 * the combo box's SelectedIndex by one. The selection-changed handler then shows the step and
 * updates which buttons are enabled. The window's location and size are read from
 * QuickTutorialConfiguration when it initializes and written back when it closes. Present builds,
 * owns and shows the window.
 */
namespace Views {
    using Morph.Global.Configuration;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    
    
    internal sealed class SlackChannelSelectionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// The SelectedIndex of this list is the only record of the current step; every navigation
        /// path reads or changes it.
        /// </summary>
        internal GroupedComboBox channelList;
        
        internal Morph.Controls.ImageButton previousButton;
        
        internal IconLabel nextButton;
        
        internal TutorialStepPresenter stepPresenter;
        
        /// <summary>
        /// Set by InitializeComponent so the markup loads at most once. The default branch of
        /// Connect also sets it.
        /// </summary>
        private bool contentLoaded;
        
        public SlackChannelSelectionDialog() {
            this.InitializeComponent();
        }
        
        #region  Code Behind for Window 
        
        /// <summary>
        /// Manual sizing is set before the saved placement is read, so the stored width and height
        /// are the ones applied.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            base.ResizeMode = System.Windows.ResizeMode.CanResize;
            base.SizeToContent = System.Windows.SizeToContent.Manual;
            this.RestoreWindowPlacement();
        }
        
        /// <summary>
        /// Placement is saved before the base handler runs, so it is stored even if a Closing
        /// handler cancels the close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            this.SaveWindowPlacement();
            base.OnClosing(e);
        }
        
        /// <summary>
        /// The key event is never marked handled, so after Escape, Left or Right the key still
        /// continues to the base handler and the focused control.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.Escape)) {
                base.Close();
            }
            else {
                if ((e.Key == System.Windows.Input.Key.Left)) {
                    this.ShowPreviousStep();
                }
                else {
                    if ((e.Key == System.Windows.Input.Key.Right)) {
                        this.ShowNextStep();
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }
        
        /// <summary>
        /// Waits for the presenter before filling the list. Setting index 0 raises the selection
        /// change that shows the first step.
        /// </summary>
        private async void dje_z6PHPTE8FC3ETRDA_ejd(object sender, System.Windows.RoutedEventArgs e) {
            await this.stepPresenter.WaitUntilReadyAsync();
            this.channelList.ItemsSource = QuickTutorialManager.GetSteps();
            this.channelList.SelectedIndex = 0;
        }
        
        /// <summary>
        /// GetSelectedStep can return null, and that null is passed to ShowContent as is.
        /// </summary>
        private void dje_zDQTUCN2WVQ4Z984SF6KPF_ejd(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            this.stepPresenter.ShowContent(this.GetSelectedStep());
            this.UpdateNavigationButtons();
        }
        
        private void dje_z7ZENSPP34TK98QZ_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.ShowPreviousStep();
        }
        
        private void dje_zWE3Z7ECUFCUB4ZZ_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.ShowNextStep();
        }
        
        private void UpdateNavigationButtons() {
            WpfUtil.EnableControls(this.CanShowPrevious(), new System.Windows.UIElement[] {
                        this.previousButton});
            WpfUtil.EnableControls(this.CanShowNext(), new System.Windows.UIElement[] {
                        this.nextButton});
        }
        
        /// <summary>
        /// At index 0 nothing happens. Otherwise the index change reaches the selection-changed
        /// handler, which redraws the step.
        /// </summary>
        private void ShowPreviousStep() {
            if (this.CanShowPrevious()) {
                this.channelList.SelectedIndex = (this.channelList.SelectedIndex - 1);
            }
        }
        
        private void ShowNextStep() {
            if (this.CanShowNext()) {
                this.channelList.SelectedIndex = (this.channelList.SelectedIndex + 1);
            }
        }
        
        private bool CanShowPrevious() {
            return (this.channelList.SelectedIndex > 0);
        }
        
        /// <summary>
        /// The bound is taken from a fresh GetSteps() call, not from the list's items. With 5
        /// steps, index 3 gives 3 &lt; 4, which is true, and index 4 gives false.
        /// </summary>
        private bool CanShowNext() {
            return (this.channelList.SelectedIndex < (QuickTutorialManager.GetSteps().Count - 1));
        }
        
        /// <summary>
        /// Returns null when nothing is selected or the item is not a ChartNote.
        /// </summary>
        private ChartNote GetSelectedStep() {
            return (this.channelList.SelectedItem as ChartNote);
        }
        
        /// <summary>
        /// Uses the same configuration object as SaveWindowPlacement, so the saved values
        /// round-trip between sessions.
        /// </summary>
        private void RestoreWindowPlacement() {
            ConfigurationUtil.ReadWindowLocationAndSize(this, QuickTutorialConfiguration.fvd());
        }
        
        private void SaveWindowPlacement() {
            ConfigurationUtil.SaveWindowLocationAndSize(this, QuickTutorialConfiguration.fvd());
        }
        
        /// <summary>
        /// ShowDialog blocks the caller until the window closes. The owner keeps the dialog above
        /// that window.
        /// </summary>
        public static void Present(Window owner) {
            SlackChannelSelectionDialog dialog = new SlackChannelSelectionDialog();
            dialog.Owner = owner;
            dialog.ShowDialog();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/a;component/dje_zHWHP33W6BN4WCS_ejd.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        /// <summary>
        /// Builds a delegate of the requested type bound to this instance's method with the given
        /// name, so handlers named in markup reach these methods.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Each connection id stores one named element in its field. Ids 1 to 4 must stay in
            // step with the markup.
            switch (connectionId) {
                case 1:
                this.channelList = ((GroupedComboBox)(target));
                break;
                case 2:
                this.previousButton = ((Morph.Controls.ImageButton)(target));
                break;
                case 3:
                this.nextButton = ((IconLabel)(target));
                break;
                case 4:
                this.stepPresenter = ((TutorialStepPresenter)(target));
                break;
                default:
                this.contentLoaded = true;
                break;
            }
        }
        #endregion
    }
}
