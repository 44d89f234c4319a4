namespace Morph.Controls.Transformations {
    using CSContracts;
    using CSContracts.Actions;
    using CSContracts.Util;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Views;

    /// <summary>
    /// Control for the DownloadFileAction property sheet
    /// </summary>
    internal partial class DownloadFileActionControl: ActionEditorBase {

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DownloadFileActionControl():
            base() {
            // This call is required by the Visual Studio WPF Designer
            InitializeComponent();
            // Adding ad hoc items on the XAML code doesn't seem
            // to work and we have to resort to this workaround
            this.rsFileExistsAction.LoadEnumItems<FileExistsOptionWithRename>();
        }

        #endregion

        #region ITransformationControl Members

        /// <summary>
        /// Gets the transformation casted in the correct type.
        /// </summary>
        public DownloadFileAction/*!*/ CastedTransformation {
            get {
                return (DownloadFileAction)Action;
            }
        }
        
        /// <summary>
        /// See inherited documentation.
        /// </summary>
        public override void ShowPropertiesOverride() {
            // Properties have to be shown one by one
            this.Url = CastedTransformation.Url.Clone();
            this.FileName = CastedTransformation.FileName.Clone();
            this.UseCredentials = CastedTransformation.UseCredentials;
            // With credentials off, the user name and password boxes keep whatever they already
            // held.
            if (this.UseCredentials) {
                this.UserName = CastedTransformation.UserName;
                this.Password = CastedTransformation.Password;
            }
            this.FileExistsAction = CastedTransformation.FileExistsOption;
            // This has to run after UseCredentials is set, so that the credential fields match the
            // loaded value.
            SetVisibilityOfControls();
        }
        
        /// <summary>
        /// See inherited documentation.
        /// </summary>
        public override void SetInitialFocus() {
            this.ctlUrl.Focus();
        }

        /// <summary>
        /// See inherited documentation.
        /// </summary>
        /// <param name="propertyChanges"></param>
        public override void GetPropertyChangesOverride(PropertyChangeList/*!*/ propertyChanges) {
            // Properties have to be checked one by one
            if (!this.Url.Equals(CastedTransformation.Url)) {
                // Each change is recorded with its display name, old value and new value, in that
                // order.
                propertyChanges.Add(ResourceStrings.Lookup(1419641188),
                    CastedTransformation.Url, this.Url);
            }
            if (!this.FileName.Equals(CastedTransformation.FileName)) {
                propertyChanges.Add(ResourceStrings.Lookup(1419656565),
                     CastedTransformation.FileName, this.FileName);
            }
            // The flag is compared on its own, so switching credentials on or off is recorded even
            // when the user name and password did not change.
            if (this.UseCredentials != CastedTransformation.UseCredentials) {
                propertyChanges.Add(ResourceStrings.Lookup(1419641202),
                    CastedTransformation.UseCredentials, this.UseCredentials);
            }
            // User name and password are compared only while credentials are on, so stale values
            // left in hidden fields are never reported as changes.
            if (this.UseCredentials) {
                if (this.UserName != CastedTransformation.UserName) {
                    propertyChanges.Add(ResourceStrings.Lookup(1419641093),
                        CastedTransformation.UserName, this.UserName);
                }
                if (this.Password != CastedTransformation.Password) {
                    propertyChanges.Add(ResourceStrings.Lookup(1419651872),
                        CastedTransformation.Password, this.Password);
                }
            }
            if (this.FileExistsAction != CastedTransformation.FileExistsOption) {
                propertyChanges.Add(ResourceStrings.Lookup(1419665189),
                    CastedTransformation.FileExistsOption, this.FileExistsAction);
            }
        }
        
        /// <summary>
        /// See inherited documentation.
        /// </summary>
        public override void Apply() {
            // Properties have to be applied one by one
            CastedTransformation.Url = this.Url;
            CastedTransformation.FileName = this.FileName;

            CastedTransformation.UseCredentials = this.UseCredentials;
            // When credentials are off, the stored user name and password are left as they were,
            // not cleared, so turning credentials back on shows the old values again.
            if (this.UseCredentials) {
                CastedTransformation.UserName = this.UserName;
                CastedTransformation.Password = this.Password;
            }

            CastedTransformation.FileExistsOption = this.FileExistsAction;
        }
        
        /// <summary>
        /// See inherited documentation.
        /// </summary>
        public override bool Validate() {
            // Validation stops at the first failure, so the file path is checked only once the URL
            // is valid.
            if (!this.ctlUrl.ValidateRequired(ResourceStrings.Lookup(1419641110))) {
                return false;
            }
            if (!this.ctlFileName.Validate(null, null)) {
                return false;
            }
            // Additional validation not needed for user name or password
            return true;
        }

        /// <summary>
        /// See inherited documentation.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateRelativePath() {
            return this.ctlFileName.ValidateRelativePath();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets visibility of controls depending on various criteria.
        /// </summary>
        private void SetVisibilityOfControls() {
            // Show / hide various text boxes depending on whether
            // a password is needed or not
            WpfUtil.SetVisibility(UseCredentials,
                new UIElement[] { this.tbUserName, this.txtUserName, this.tbPassword, this.pwdPassword });
            // The context is refreshed after the fields are shown or hidden so that it picks up
            // the new layout.
            Container?.Resize();
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets or sets the url.
        /// </summary>
        private TypifiedExpression Url {
            get {
                return this.ctlUrl.TypifiedExpression;
            }
            set {
                this.ctlUrl.TypifiedExpression = value;
            }
        }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        private TypifiedPath FileName {
            get {
                return this.ctlFileName.TypifiedPath;
            }
            set {
                this.ctlFileName.TypifiedPath = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the transformation uses 
        /// user credentials or not.
        /// </summary>
        private bool UseCredentials {
            get {
                // IsChecked is a nullable bool, and .Value throws if it is null, so the check box
                // must never be left in the indeterminate state.
                return this.chkUseCredentials.IsChecked.Value;
            }
            set {
                this.chkUseCredentials.IsChecked = value;
            }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        private string UserName {
            get {
                // The user name is trimmed, so surrounding spaces are neither stored nor counted
                // as a change.
                return this.txtUserName.Text.Trim();
            }
            set {
                this.txtUserName.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        private string Password {
            get {
                // Password is not extracted using binding
                return this.pwdPassword.Password;
            }
            set {
                // Password is not set using binding
                this.pwdPassword.Password = value;
            }
        }

        /// <summary>
        /// Gets or sets the behaviour to follow when the filename
        /// already exists.
        /// </summary>
        private FileExistsOptionWithRename FileExistsAction {
            get {
                // The radio list was filled in enum declaration order, so the selected index is
                // cast straight to the enum value; this holds only while the enum's values run 0,
                // 1, 2... in that order.
                return (FileExistsOptionWithRename)this.rsFileExistsAction.SelectedIndex;
            }
            set {
                // An enum value with no matching item gives an index outside the list, so no
                // option ends up selected.
                this.rsFileExistsAction.SelectedIndex = (int)value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when checkbox is checked / unchecked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [SuppressMessage("Microsoft.Performance", "CA1811")]
        private void chkUseCredentials_CheckedUnchecked(object sender,
            RoutedEventArgs e) {
            // Shared handler for both Checked and Unchecked, so the credential fields follow every
            // toggle.
            SetVisibilityOfControls();
        }

        #endregion
    }
}
