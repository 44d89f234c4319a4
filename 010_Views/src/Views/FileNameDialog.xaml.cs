using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileNameDialog.xaml
    /// </summary>
    internal sealed partial class FileNameDialog : FileTaskWindowBase
    {
        /// <summary>
        /// Empty until SetOriginalName; ShowForLocation sets it before the window is shown.
        /// </summary>
        private string originalName = string.Empty;


        /// <summary>
        /// Initializes a new instance of the <see cref="FileNameDialog"/> class.
        /// </summary>
        public FileNameDialog ()
        {
            InitializeComponent ();

            this.nameInput.ConfigureClearAction ();
            this.statusTile.AddCopyButton (null, false);
        }


        /// <summary>
        /// Gets the original name of the file or folder.
        /// </summary>
        /// <returns>The name of the file or folder.</returns>
        public string GetOriginalName ()
        {
            return this.originalName;
        }

        /// <summary>
        /// Sets the original name.
        /// </summary>
        /// <param name="originalName">Original name.</param>
        public void SetOriginalName (string originalName)
        {
            this.originalName = originalName;
        }

        
        /// <summary>
        /// Shows the location and the original name once the window is loaded.
        /// </summary>
        protected override void RunOnLoaded()
        {
            // Deferred to load so the location and the prefilled name are applied to laid-out
            // controls.
            this.locationPicker.ShowLocation (Location); 
            SetNameInput (GetOriginalName ()); 
            
            OnStarted();
        }


        /// <summary>
        /// Updates the visibility of the controls for the current state of the task.
        /// </summary>
        protected override void OnStarted()
        {
            // One method covers every state: before start the name entry, while cancellable the
            // progress grid, once stopped the status tile and cancel button.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (!IsStopped(), new UIElement[] { this.locationPicker });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (!CanCancel() && !IsStopped(), new UIElement[] { this.okButton, this.statusText, this.nameInput });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (CanCancel() && !IsStopped(), new UIElement[] { this.contentGrid });
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (IsStopped(), new UIElement[] { this.statusTile, this.cancelButton });

            UpdateButtonLabel (this.closeButton);
        }


        /// <summary>
        /// Called when the task has failed.
        /// </summary>
        protected override void OnFailed(string value)
        {
            // Status text is set before the refresh so the tile shows the message when it becomes
            // visible.
            this.statusTile.Text = value;
            OnStarted();
        } 


        /// <summary>
        /// Called when the header text of the task changes.
        /// </summary>
        protected override void OnStatusMessage(string value)
        {
            this.headerPanel.SetTexts (value, string.Empty);
        }


        /// <summary>
        /// Called when the task runs into a conflict.
        /// </summary>
        protected override void OnWaitingForInput(Morph.DataDrivers.FileManager.FileTask task)
        {
            this.conflictView.ShowConflict (task);
            // Conflict view appears only when the conflict offers choices.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (this.conflictView.HasChoices(), new UIElement[] { this.conflictView });
        }


        /// <summary>
        /// Checks whether the new name can be used.
        /// </summary>
        private bool ContinueClickOK()
        {
            // Invalid names stop here; the validator reports its own message.
            if (!this.nameInput.ValidateInput (ResourceStrings.ResolveString (548576951), false, null, false))
            {
                return false;                
            }
            // Both sides compare trimmed input to the stored name exactly, so a case-only rename
            // is not rejected here.
            if (GetNameInput () == GetOriginalName ())
            {
                this.nameInput.Focus();
                MessageDialogs.ShowError (ResourceStrings.ResolveString (548516495), this);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Called when the OK button is clicked.
        /// </summary>
        private void OnOKClick()
        {
            if (!ContinueClickOK())
            {
                return;
            }

            // Header shows the original name before the task starts, as the task may change it
            // later.
            this.headerPanel.SetTexts (ResourceStrings.ResolveString (548518213), GetOriginalName ());
            // The rename reads its input from this window, so the name must be validated first.
            SetFileTask (FileOperationService.RenameFile (this));
            OnStarted();
        }


        /// <summary>
        /// Called when the OK button is clicked.
        /// </summary>
        private void OnBtnOKClick(object sender, RoutedEventArgs e)
        {
            OnOKClick();
        }


        /// <summary>
        /// Called when the cancel button is clicked.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }


        /// <summary>
        /// Called when the close button is clicked.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }


        /// <summary>
        /// Hides the conflict choices.
        /// </summary>
        private void OnLoaded(object sender, System.EventArgs e)
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility (false, new UIElement[] { this.conflictView });
        }


        /// <summary>
        /// Gets the new name of the item.
        /// </summary>
        /// <returns>The new name.</returns>
        public string GetNameInput()
        {
            // Surrounding spaces are dropped, so "  a.txt " renames to "a.txt".
            return this.nameInput.Text.Trim();
        }


        /// <summary>
        /// Sets the new name of the item.
        /// </summary>
        /// <param name="value">The new name.</param>
        public void SetNameInput(string value)
        {
            this.nameInput.Text = value;
        }


        /// <summary>
        /// Shows the rename window.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="fileOrFolderName">Name of the file or folder.</param>
        /// <param name="owner">The owner.</param>
        public static void ShowForLocation (Morph.DataDrivers.FileManager.Locations.ILocation location, string fileOrFolderName, Window owner)
        {
            // Shown modeless; the caller returns at once and the window outlives the call.
            var panel = new FileNameDialog();

            panel.SetOriginalName (fileOrFolderName);
            panel.Location = location; 
            panel.Owner = owner;

            panel.Show ();
        }


        /// <summary>
        /// Shows the rename window.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="owner">The owner.</param>
        public static void ShowForFileTarget (LocationItem item, Window owner)
        {
            // Nothing opens when the item or its selection is null.
            if (item != null && item.GetSelectedItem() != null)
            {
                ShowForLocation (item.Location, item.GetSelectedItem().NameWithExtension, owner);
            }
        }
    }
}
