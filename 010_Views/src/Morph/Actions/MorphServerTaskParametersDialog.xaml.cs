/*
 * A modal WPF dialog for editing a server task's parameters, working on a copy so the caller's
 * collection is untouched. The static ShowDialog clones the parameters, opens the window and
 * returns the edited copy only when OK passes validation. On load the dialog gets a server
 * connection and passes the session, metadata, task and parameters to the parameter control, with
 * a progress indicator shown in place of the scroll area meanwhile. Load errors and the control's
 * success or error events write to a message label, which is visible only while it has text.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.MorphServer;

namespace Morph.Actions
{
    internal partial class MorphServerTaskParametersDialog
    {
        public MorphServerTaskParametersDialog() => InitializeComponent();

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing together with the grip lets the user resize the window freely instead
            // of it tracking its content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The parameter control is disposed on every close, including a Cancel or the
            // title-bar close.
            this.ctlParameters.Dispose();
            base.OnClosing(e);
        }

        public MorphServerTask Task { get; private set; }
        public MorphServerTaskParameterCollection TaskParameters { get; private set; }
        public Morph.CSContracts.MetaDataset MetaDataset { get; private set; }
        public IServerConnection Connection { get; private set; }

        public static MorphServerTaskParameterCollection ShowDialog(MorphServerTask task, MorphServerTaskParameterCollection taskParameters, Morph.CSContracts.MetaDataset metaDataset, Window owner = null) {

            // Clone is called on taskParameters, so it must not be null.
            var dlg = new MorphServerTaskParametersDialog { Task = task, MetaDataset = metaDataset, TaskParameters = taskParameters.Clone(), Owner = owner };
            var result = dlg.ShowDialog();
            // ShowDialog returns bool?, so both false and null (cancel or close) give null to the
            // caller.
            return result == true ? dlg.TaskParameters : null;
        }

        private void window_Loaded(object sender, RoutedEventArgs e) 
        {
            ShowTaskParameters();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Show the task parameters
        /// </summary>
        private async void ShowTaskParameters()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this.ctlProgress);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, ctlScrollViewer);

            // A cancelled operation ends quietly with no message; any other exception puts its
            // text in lblMessage.
            try
            {
                var ctl = ctlParameters;
                ctl.SetServerSession(await ServerConnections.GetConnectionAsync(CancellationToken.None));

                ctl.MetaDataset = MetaDataset;
                await ctl.GetServerApiTask(Task);
                ctl.SetTaskParameters  (TaskParameters);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                lblMessage.Text = ex.Message;
                // The parameters are still handed to the control after a failure, so the user can
                // see and edit them without the server task details.
                ctlParameters.SetTaskParameters(TaskParameters);
                SetAvailabilityOfControls();

            }
            finally
            {
                // Runs on success and failure alike, so the progress indicator is never left
                // showing.
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.ctlProgress);
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, ctlScrollViewer);

            }
        }


        #region  Control events

        private void ctlParameters_ShowParametersSuccess(object sender, EventArgs e)
        {
            lblMessage.Text = string.Empty;
            SetAvailabilityOfControls();
        }

        private void ctlParameters_ShowParametersError(object sender, Morph.CSContracts.StringEventArgs e)
        {
            lblMessage.Text = e.Value;
            SetAvailabilityOfControls();
        }
        #endregion control events



        #region Set Coontrol Availability

        /// <summary>
        /// Set the availability of the <see cref="lblMessage"/> control
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // An empty or null message hides the label; any text shows it.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
        }
        #endregion

        #region Validation of input

        private bool Validate()
        {
          if (!this.ctlParameters.Validate())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Apply copies nothing itself; it only passes on the control's Validate result, so
        /// TaskParameters is returned as the control left it.
        /// </summary>
        private bool Apply() 
        {
            if (!Validate())
            {
                return false;
            }
          return true;
        }
        #endregion validation of input



        #region dialog and error events

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the modal window and makes ShowDialog return the
            // copy; if validation fails the dialog stays open.
            if (Apply()) { DialogResult = true; }
        }

        #endregion dialog events
    }
}
