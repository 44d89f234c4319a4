/*
 * Lets the user edit a command that lists files in Qlik Cloud, optionally limited to one space and
 * optionally bound to one app. ShowProperties copies the command's values into two checkboxes, a
 * space-name control and an app control, then starts loading spaces and the app selection.
 * GetPropertyChanges and Apply both read the current control values back through private
 * properties. The space name and app definition are compared and written only while their checkbox
 * is ticked. The checkbox handlers and the app control's success and error events re-run
 * SetAvailabilityOfControls, so visibility follows every change.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Morph.Commands
{
	/// <summary>
	/// Interaction logic for QlikCloudCommandListFilesControl.xaml
	/// </summary>
	internal partial class QlikCloudCommandListFilesControl : QlikCloudPropertyPanel
	{
		public QlikCloudCommandListFilesControl()
		{
			InitializeComponent();

			ctlSpaceName.HideTextOption();
			ctlSpaceName.HideFilterOption();
			// Clearing the space-name control reloads the space list instead of leaving it empty.
			ctlSpaceName.SetClearAction(new System.Action(ShowSpaces));
		}

		public QlikCloudCommandListFiles CastedCommand { get
			{
				return (QlikCloudCommandListFiles)GetCommandBase();
			}
		}

		public override void ShowProperties()
		{
			// gui controls will be set accordingly and event handlers will fire
			InSpace = CastedCommand.InSpace;
			// The control receives the result of Clone rather than the command's own SpaceName
			// object.
			SpaceName = CastedCommand.SpaceName.Clone();

			BoundToApp = CastedCommand.BoundToApp;

            // Visibility is set before loading starts. ShowSpaces and SetAppDefinition are async
            // void, so each returns at its first await and calls SetAvailabilityOfControls again
            // when it finishes.
            SetAvailabilityOfControls();

			ShowSpaces();

			SetAppDefinition();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
		{
			if (CastedCommand.InSpace != InSpace)
			{
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548553897), CastedCommand.InSpace, InSpace);
			}
			// The space name counts as a change only while InSpace is ticked. With the box
			// unticked, a differing name records nothing.
			if (InSpace && 
				!CastedCommand.SpaceName.Equals(SpaceName))
			{
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548554069), CastedCommand.SpaceName, SpaceName);
			}

			if (CastedCommand.BoundToApp != BoundToApp)
			{
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548553819), CastedCommand.BoundToApp, BoundToApp);
			}
			if (BoundToApp &&
				!CastedCommand.AppDefinition.Equals(AppDefinition))
			{
                propertyChanges.AddItem(CastedCommand, ResourceStrings.ResolveString(548553802), CastedCommand.AppDefinition, AppDefinition);
			}
		}

		public override void Apply()
		{
			CastedCommand.InSpace = InSpace; 
			// When InSpace is false, the command keeps its previous SpaceName, so ticking the box
			// again later finds the old value.
			if (InSpace)
			{
				CastedCommand.SpaceName = SpaceName;
			}

			CastedCommand.BoundToApp = BoundToApp;
			// The same rule applies to the app: AppDefinition is written only while BoundToApp is
			// ticked.
			if (BoundToApp)
			{
				CastedCommand.AppDefinition = AppDefinition;
			}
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

                // When a connector is assigned, no app selection is required. UpdateDataConnector
                // later passes BoundToApp instead, so a selection is required only when the
                // command is bound to an app.
                ctlApp.SetDataConnector(value, requiredSelection: false);
            }
        }

        public override void UpdateDataConnector()
		{
			ctlApp.SetDataConnector(DataConnector, BoundToApp);

			ShowSpaces();
        }

        private void SetAvailabilityOfControls()
        {
			// A message label shows only if its feature is ticked and the label holds text. For
			// example, an error in lblSpaceMessage stays hidden while InSpace is false.
			Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(BoundToApp && !string.IsNullOrEmpty(lblAppMessage.Text), lblAppMessage);
			Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(InSpace && !string.IsNullOrEmpty(lblSpaceMessage.Text), lblSpaceMessage);
			Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(InSpace, ctlSpaceName);
			Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(BoundToApp, ctlApp);

			// The container is resized because the shown controls change the panel's height.
			GetActionContainer().Resize();
		}

        
        /// <summary>
        /// Does nothing unless BoundToApp is true. The control gets a clone of the command's app
        /// definition.
        /// </summary>
        private async void SetAppDefinition()
        {
            if (BoundToApp == true)
            {
                await ctlApp.SetAppDefinition(CastedCommand.AppDefinition.Clone());
                SetAvailabilityOfControls();
            }
        }
        

        /// <summary>
        /// Loads spaces only when InSpace is true; the load fills ctlSpaceName and reports into
        /// lblSpaceMessage.
        /// </summary>
        private async void ShowSpaces()
        {
            if (InSpace == true)
            {
                await LoadSpacesAsync(ctlSpaceName, lblSpaceMessage);
                SetAvailabilityOfControls();
            }
        }

        private bool InSpace
        {
			get
			{
				return chkInSpace.IsChecked.Value;
			}

			set
			{
				chkInSpace.IsChecked = value;
			}
		}

        private TypifiedText SpaceName
        {
			get
			{
				return ctlSpaceName.TypifiedText;
			}

			set
			{
				ctlSpaceName.TypifiedText = value;
			}
		}

		private bool BoundToApp
		{
			get
			{
				return chkBoundToApp.IsChecked.Value;
			}

			set
			{
				chkBoundToApp.IsChecked = value;
			}
		}

		private QlikCloudAppDefinition AppDefinition
		{
			get
			{
				return ctlApp.AppDefinition;
			}	
		}

        void ctlApp_ShowAppsSuccess(object sender, EventArgs e)
        {
            // Clearing the text makes SetAvailabilityOfControls hide lblAppMessage.
            lblAppMessage.Text = string.Empty;

            SetAvailabilityOfControls();
        }

        void ctlApp_ShowAppsError(object sender, ExceptionEventArgs e)
        {
            // The error goes into lblAppMessage, which becomes visible only if BoundToApp is
            // ticked.
            lblAppMessage.ShowException(e.GetException(), null, string.Empty);

            SetAvailabilityOfControls();
        }

        private void chkInSpace_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();

            // Ticking the box loads spaces. Unticking only hides the controls, because ShowSpaces
            // checks InSpace first.
            ShowSpaces();
        }

        private void chkBoundToApp_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();

            SetAppDefinition();
        }
    }
}
