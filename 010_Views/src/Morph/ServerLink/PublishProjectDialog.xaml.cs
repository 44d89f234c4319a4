/*
 * Wraps a publish control for a project in a modal window. The project is handed to the control
 * when the window loads. The publish button follows the control's CanSave each time it raises
 * CanPublishChanged. Clicking publish closes the dialog with a true result only if the control's
 * save succeeds. The window's size and position are restored on construction and saved on closing.
 */
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using System;
using System.Net.Http;
using System.Windows;

namespace Morph.ServerLink
{
    /// <summary>
    /// Interaction logic for PublishProjectDialog.xaml
    /// </summary>
    partial class PublishProjectDialog : DialogWindowBase
    {
        public Project Project { get; private set; }

        public PublishProjectDialog()
        {
            InitializeComponent();
            ReadSettings();
        }

        private void window_Loaded(Object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            // Project is assigned by ShowPublishProjectDialog before ShowDialog, so it is already
            // set when the window loads.
            ctlPublish.LoadProject(this.Project);
            SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ctlPublish.Unload();
            SaveSettings();

            base.OnClosing(e);
        }

        private async void btnPublish_Click(Object sender, RoutedEventArgs e)
        {
            // A failed save leaves the dialog open so the user can correct the input.
            if (await ctlPublish.SaveAsync())
                this.DialogResult = true;
        }

        private void ctlPublish_CanPublishChanged(Object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(ctlPublish.CanSave(), btnPublish);
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.PublishProjectDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.PublishProjectDialogLocationAndSize);
        }

        public static Boolean ShowPublishProjectDialog(Project proj, Window owner = null)
        {
            var dlg = new PublishProjectDialog()
            {
                Project = proj,
                Owner = owner
            };

            // A window closed without DialogResult set yields false.
            return dlg.ShowDialog().Value;
        }
    };
}
