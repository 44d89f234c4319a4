/*
 * Lets the user edit a command that reloads one Qlik Cloud app, with flags for a partial reload
 * and for not waiting until the reload finishes. ShowProperties sets both checkboxes and then
 * awaits the app control loading a clone of the command's app definition. Unlike the list-files
 * panel, no checkbox gates the app here: GetPropertyChanges always compares it and Apply always
 * writes it. The app control's success and error events update one message label and resize the
 * container.
 */
using System;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Morph.Commands
{
	/// <summary>
	/// Interaction logic for QlikCloudCommandReloadAppControl.xaml
	/// </summary>
	internal partial class QlikCloudCommandReloadAppControl : QlikCloudPropertyPanel
	{
        public QlikCloudCommandReloadAppControl()
        {
            InitializeComponent();
        }

        public QlikCloudCommandReloadApp CastedCommand
        {
            get
            {
                return (QlikCloudCommandReloadApp)GetCommandBase();
            }
        }

        /// <summary>
        /// Because this is async void, the caller resumes at the await before the app definition
        /// has finished loading.
        /// </summary>
        public override async void ShowProperties()
		{
			// gui controls will be set accordingly and event handlers will fire
			PartialReload = CastedCommand.PartialReload;
			DontWaitUntilReloadFinishes = CastedCommand.DontWaitUntilReloadFinishes;

			await ctlApp.SetAppDefinition(CastedCommand.AppDefinition.Clone());
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Equals compares the command's stored definition with the control's current one, so
            // any difference in the selected app is recorded.
            if (!CastedCommand.AppDefinition.Equals(AppDefinition))
            {
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548553802), CastedCommand.AppDefinition, AppDefinition);
            }
            if (CastedCommand.PartialReload != PartialReload)
            {
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548559849), CastedCommand.PartialReload, PartialReload);
            }
            if (CastedCommand.DontWaitUntilReloadFinishes != DontWaitUntilReloadFinishes)
            {
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548559765), CastedCommand.DontWaitUntilReloadFinishes, DontWaitUntilReloadFinishes);
            }
        }

        public override void Apply()
        {
            // All three values are written unconditionally, including a definition the user left
            // unchanged.
            CastedCommand.AppDefinition = AppDefinition;
            CastedCommand.PartialReload = PartialReload;
            CastedCommand.DontWaitUntilReloadFinishes = DontWaitUntilReloadFinishes;
        }

        public override void Dispose()
        {
            base.Dispose();

            ctlApp.Dispose();
        }

        public override QlikCloudDataConnector DataConnector
        {
            get => base.DataConnector;
            set
            {
                base.DataConnector = value;

                // Assigning a connector requires no selection, while UpdateDataConnector passes
                // true. Only after an update does the app control demand a chosen app.
                ctlApp.SetDataConnector(value, requiredSelection: false);
            }
        }

        public override void UpdateDataConnector()
        {
            // Unlike the list-files panel, no reload of other lists follows; only the app control
            // is refreshed.
            ctlApp.SetDataConnector(DataConnector, requiredSelection: true);
        }

        private QlikCloudAppDefinition AppDefinition
        {
            get
            {
                return ctlApp.AppDefinition;
            }
        }

        private bool PartialReload
        {
            get
            {
                return chkPartialReload.IsChecked.Value;
            }

            set
            {
                chkPartialReload.IsChecked = value;
            }
        }

        private bool DontWaitUntilReloadFinishes
        {
            get
            {
                return chkDontWaitUntilReloadFinishes.IsChecked.Value;
            }

            set
            {
                chkDontWaitUntilReloadFinishes.IsChecked = value;
            }
        }

        private void SetAvailabilityOfControls()
        {
            // The label is visible exactly when it has text, for example after ShowException
            // filled it.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            GetActionContainer().Resize();
        }

        void ctlApp_ShowAppsSuccess(object sender, EventArgs e)
        {
            // An empty text hides the message label on the following visibility pass.
            lblMessage.Text = string.Empty;

            SetAvailabilityOfControls();
        }

        void ctlApp_ShowAppsError(object sender, ExceptionEventArgs e)
        {
            // The exception from the event arguments fills lblMessage, and the next call makes it
            // visible and resizes the container.
            lblMessage.ShowException(e.GetException(), null, string.Empty);

            SetAvailabilityOfControls();
        }
    }
}
