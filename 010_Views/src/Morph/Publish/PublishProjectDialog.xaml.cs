/*
 * Hosts a publish control for a given Project and closes with success once that control's upload
 * succeeds. ShowPublishProjectDialog sets Project before showing, window_Loaded binds it to
 * ctlPublish, and each CanPublishChanged event from ctlPublish re-enables or disables the Publish
 * button from CanUpload. The window's location and size are restored in the constructor and saved
 * on closing.
 */
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Publish
{
    /// <summary>
    /// Interaction logic for PublishProjectDialog.xaml
    /// </summary>
    internal partial class PublishProjectDialog : DialogWindowBase
    {
        #region Constructor

        public PublishProjectDialog()
        {
            this.InitializeComponent();
            this.ReadSettings();
        }

        #endregion


        #region Properties

        public Project Project { get; private set; }

        protected override bool HasMaximizeButton => true;

        #endregion


        #region Events Handlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Project is set in the object initializer before ShowDialog, so it is already
            // available when Loaded fires.
            this.ctlPublish.BindProject(this.Project);
            this.SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cleanup runs for every close, whether or not publishing succeeded.
            this.ctlPublish.Cleanup();
            this.SaveSettings();
            base.OnClosing(e);
        }

        private async void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // A failed upload leaves the dialog open so the user can try again or cancel.
            if (await this.ctlPublish.UploadAsync())
                this.DialogResult = true;
        }

        private void ctlPublish_CanPublishChanged(object sender, EventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        #endregion


        #region Methods

        private void SetAvailabilityOfControls()
        {
            // The button follows ctlPublish, so publishing is allowed only while CanUpload reports
            // true.
            WpfUtil.EnableControls(this.ctlPublish.CanUpload(), this.btnPublish);
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.PublishProjectDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.PublishProjectDialogLocationAndSize);
        }

        #endregion


        #region Static Methods

        public static bool ShowPublishProjectDialog(Project proj, Window owner = null)
        {
            var dlg = new PublishProjectDialog { Project = proj, Owner = owner };
            // True only when an upload succeeded and set DialogResult.
            return dlg.ShowDialog().Value;
        }

        #endregion
    }
}
