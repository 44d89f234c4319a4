/*
 * Modal dialog for editing a server link: host, port, HTTPS flag and the chosen server spaces.
 * EditServerLink wraps a caller's link in the dialog, and OnLoaded fills the controls from it
 * (creating an empty link if none was given) and starts an asynchronous space fetch. Save
 * validates the controls and copies their values back into the link before closing with a true
 * result. Clear asks for confirmation, drops the link and also closes with true, so the caller's
 * reference ends up null. The cancellation source shared between FetchSpaces and OnClosed lets
 * closing the window cancel a fetch that is still running.
 */
#pragma warning disable 1591

namespace Views {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    using Morph.CSContracts;
    using Morph.CSContracts.ServerLink;
    using Morph.CSContracts.Util;
    
    
    internal sealed class ServerLinkDialog : DialogWindowBase, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// The link being edited: null until EditServerLink or OnLoaded sets it, and set back to
        /// null by OnClearClick.
        /// </summary>
        private Morph.CSContracts.ServerLink.ServerLink serverLink;
        
        /// <summary>
        /// Replaced on every FetchSpaces call that passes its guard, so OnClosed cancels only the
        /// most recent request.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellation;
        
        internal System.Windows.Controls.TextBox HostTextBox;
        
        internal NumericInput PortPicker;
        
        internal DragAwareCheckBox HttpsCheckBox;
        
        internal RefreshButton BusyIndicator;
        
        internal ErrorPanel ErrorPanel;
        
        internal SpaceListView SpaceListPanel;
        
        internal System.Windows.Controls.Button ClearButton;
        
        internal System.Windows.Controls.Button SaveButton;
        
        internal System.Windows.Controls.Button CancelButton;
        
        private bool contentLoaded;
        
        public ServerLinkDialog() {
            this.InitializeComponent();

            // Controls are filled on Loaded rather than here, because EditServerLink sets the link
            // only after construction.
            this.Loaded += OnLoaded;
        }
        
        /// <summary>
        /// ServerLink
        /// </summary>
        public Morph.CSContracts.ServerLink.ServerLink GetServerLink() {
            return this.serverLink;
        }
        
        /// <summary>
        /// ServerLink
        /// </summary>
        public void SetServerLink(Morph.CSContracts.ServerLink.ServerLink value) {
            this.serverLink = value;
        }
        
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after the base initialization, so it overrides any SizeToContent value set in
            // the markup.
            this.SizeToContent = SizeToContent.Manual;            
        }
        
        protected override void OnClosed(EventArgs e)
        {
            // Null-conditional because a fetch may never have started, for example when the host
            // was blank or the port was 0.
            cancellation?.Cancel();
            base.OnClosed(e);
        } 
        
        private void OnLoaded(object sender, EventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            
            // Guarantees a link object, so LoadFromServerLink and SaveToServerLink can read and
            // write its properties.
            if ((this.GetServerLink() == null))
            {
                this.SetServerLink(new Morph.CSContracts.ServerLink.ServerLink());
            }
            
            this.LoadFromServerLink();
        }
        
        private void LoadFromServerLink() {
            this.SetHost(this.GetServerLink().Host);
            this.SetUseHttps(this.GetServerLink().UseHttps);
            this.SetPort(this.GetServerLink().Port);

            // FetchSpaces returns early on a blank host or a non-positive port, so a new, empty
            // link opens without contacting a server.
            this.FetchSpaces();
            this.UpdateRefreshState();
        }
        
        private bool SaveToServerLink() {
            // Full validation including the space selection; on failure nothing is written, and
            // the Save handler leaves the dialog open.
            if ((this.ValidateInput(true) == true))
            {
                this.GetServerLink().Host = this.GetHost();
                this.GetServerLink().UseHttps = this.GetUseHttps();
                this.GetServerLink().Port = this.GetPort();
                // The panel was loaded from a clone of the link's spaces, so space edits reach the
                // link only at this point.
                this.GetServerLink().Spaces = this.SpaceListPanel.GetSpaces();
                return true;
            }
            return false;
        }
        
        private bool ValidateInput(bool serverSpaceValidation) {
            // Checks run in order and stop at the first failure: host required, then port, then
            // the space selection when asked; refresh passes false to skip the last check.
            if ((ValidationHelper.ValidateRequired(this.HostTextBox, ((string)(ResourceStrings.Lookup(1419678337))), false, null) == false)) {return false;}
            if ((this.PortPicker.Validate(((string)(ResourceStrings.Lookup(1419677927))), null) == false)) {return false;}
            if ((serverSpaceValidation && (this.SpaceListPanel.ValidateSelection() == false))) {return false;}
            return true;
        }
        
        /// <summary>
        /// async void, so callers do not wait for it and exceptions from the request are handled in
        /// the catch below; a second call replaces the cancellation source while the first request
        /// may still be running.
        /// </summary>
        private async void FetchSpaces() {
            // A host that is empty after trimming, or a port of 0, returns without touching the
            // panels or the cursor.
            if ((string.IsNullOrWhiteSpace(this.GetHost()) || (this.GetPort() <= 0)))
                {return;}
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.BusyIndicator.StartBusy();
                this.cancellation = new System.Threading.CancellationTokenSource();
                
                // The URL is built from the current control values rather than the stored link, so
                // a refresh uses edits that are not saved yet.
                Morph.CSContracts.ServerLink.ServerSpaceCollection spaces = await AppServices.GetServerClient().GetSpacesAsync(Morph.CSContracts.ServerLink.ServerLink.GetServerUrl(this.GetHost(), this.GetPort(), this.GetUseHttps()), this.cancellation.Token);
                System.Windows.Input.Mouse.OverrideCursor = null;
                
                // The panel receives a clone of the stored spaces together with the spaces the
                // server returned.
                this.SpaceListPanel.LoadSpaces(this.GetServerLink().Spaces.Clone(), spaces);

                // On success the space list replaces any earlier error; the catch branch does the
                // reverse.
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.SpaceListPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ErrorPanel);
            }
            catch (Exception exception)
            {
                // Any exception from the request lands here: the error is shown and the space list
                // is hidden.
                this.ErrorPanel.ShowError(exception, null);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.SpaceListPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.ErrorPanel);
            }
            finally
            {
                // Cursor and busy state are reset whether the request succeeded or threw.
                System.Windows.Input.Mouse.OverrideCursor = null;
                this.BusyIndicator.StopBusy();
            }
        }
        
        private void UpdateRefreshState() {
            // The refresh button is enabled only for a non-blank host and a port above 0, the same
            // test FetchSpaces uses.
            Morph.CSContracts.Util.WpfUtil.EnableControls(((string.IsNullOrWhiteSpace(this.GetHost()) == false) 
                            && (this.GetPort() > 0)), this.BusyIndicator);
        }
        
        /// <summary>
        /// Host edits recompute the refresh button state as the text changes.
        /// </summary>
        private void OnHostTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateRefreshState();
        }
        
        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e) {
            // Validates host and port but not the space selection, since the spaces are what a
            // refresh loads.
            if ((this.ValidateInput(false) == false)) {return;}
            this.FetchSpaces();
        }
        
        private void OnClearClick(object sender, RoutedEventArgs e) {
            if ((MessageService.Confirm(((string)(ResourceStrings.Lookup(1419713509))), null) == false)) {return;}
            // A null link with a true result makes EditServerLink hand null back to the caller.
            this.SetServerLink(null);
            this.DialogResult = true;
        }
        
        private string GetHost() {
            // Trimmed, so surrounding spaces never reach the link or the URL.
            return this.HostTextBox.Text.Trim();
        }
        
        private void SetHost(string value) {
            this.HostTextBox.Text = value;
        }
        
        private bool GetUseHttps() {
            // Reading Value requires IsChecked to be non-null, so the check box must not be left
            // indeterminate.
            return this.HttpsCheckBox.IsChecked.Value;
        }
        
        private void SetUseHttps(bool value) {
            this.HttpsCheckBox.IsChecked = value;
        }
        
        private int GetPort() {
            // Convert.ToInt32 turns the picker's value into the int stored in the link and used in
            // the URL.
            return Convert.ToInt32(this.PortPicker.Value);
        }
        
        private void SetPort(int value) {
            this.PortPicker.Value = value;
        }
        
        /// <summary>
        /// Shows the dialog modally and replaces the ref link only when the result is true: after
        /// Save it is the edited link, and after Clear it is null. Any other close leaves the
        /// caller's link untouched.
        /// </summary>
        public static bool EditServerLink(ref Morph.CSContracts.ServerLink.ServerLink serverLink, System.Windows.Window owner) {
            ServerLinkDialog dialog = new ServerLinkDialog();
            dialog.SetServerLink(serverLink);
            if ((owner != null)) {
                // The passed window becomes the owner, so the dialog is centred over it.
                dialog.Owner = owner;
            }
            bool okClicked = dialog.ShowDialog().Value;
            if (okClicked) {
                serverLink = dialog.GetServerLink();
            }
            return okClicked;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(((string)(ResourceStrings.Lookup(1419713432))), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Builds a delegate of the requested type bound to this dialog, looking up the handler
        /// method by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            System.Delegate result = System.Delegate.CreateDelegate(delegateType, this, handler);
            return result;
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Called once per named element with its markup id; ids 1, 4, 7 and 8 also attach
            // their text-changed or click handlers.
            switch (connectionId)
            {
            case 1:
            this.HostTextBox = ((System.Windows.Controls.TextBox)(target));
            
            this.HostTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnHostTextChanged);
            
            return;
            case 2:
            this.PortPicker = ((NumericInput)(target));
            return;
            case 3:
            this.HttpsCheckBox = ((DragAwareCheckBox)(target));
            return;
            case 4:
            this.BusyIndicator = ((RefreshButton)(target));
            
            this.BusyIndicator.Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick);
            
            return;
            case 5:
            this.ErrorPanel = ((ErrorPanel)(target));
            return;
            case 6:
            this.SpaceListPanel = ((SpaceListView)(target));
            return;
            case 7:
            this.ClearButton = ((System.Windows.Controls.Button)(target));
            
            this.ClearButton.Click += new System.Windows.RoutedEventHandler(this.OnClearClick);
            
            return;
            case 8:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            
            // Closes with a true result only when SaveToServerLink validated and wrote the values;
            // otherwise the dialog stays open.
            this.SaveButton.Click += new System.Windows.RoutedEventHandler(delegate (object sender, RoutedEventArgs e) {if (SaveToServerLink() == true)
                        {this.DialogResult = true;}
                    });
            
            return;
            case 9:
            this.CancelButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
