using System;
using System.Windows;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction at design-time: Configuration window for a QlikCloudCommandUploadFile
    /// </summary>
    partial class QlikCloudCommandUploadFileControl : QlikCloudPropertyPanel
    {
        #region Constructors and Destructors

        public QlikCloudCommandUploadFileControl()
        {
            InitializeComponent();

            // The space field only offers a list of existing spaces, so free text and filtering
            // are hidden. Clearing the field reloads that list.
            this.ctlSpaceName.HideTextOption();
            this.ctlSpaceName.HideFilterOption();
            this.ctlSpaceName.SetClearAction(ShowSpaces);

            // Passing null excludes no value, so every QlikCloudFileExistsOption gets a button.
            // FileExistsOption casts SelectedIndex straight to the enum, so button order must
            // match the enum's values 0, 1, 2 and so on.
            rsFileExistsOption.SetEnumOptionsExcept<QlikCloudFileExistsOption>(null);
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The command which is to be edited by this control
        /// Provide a stronger type than the Command property in CommandControlBase
        /// </summary>
        public QlikCloudCommandUploadFile CastedCommand
        {
            get { return (QlikCloudCommandUploadFile)this.GetCommandBase(); }
        }

        /// <summary>
        /// Set the DataConnector in this control to a new value and pass it on to the app selector
        /// </summary>
        public override QlikCloudDataConnector DataConnector
        {
            get
            {
                return base.DataConnector;
            }
            set
            {
                base.DataConnector = value;
                // The app is not bound when the connector is first set. UpdateDataConnector passes
                // BindToApp instead, so the current app in ctlApp is kept.
                this.ctlApp.SetDataConnector(value, bindApp: false);
            }
        }

        #endregion Properties

        #region Methods

        public override void ShowProperties()
        {
            // The values are cloned so that edits in the controls leave the command untouched
            // until Apply. GetPropertyChanges relies on this to compare old against new.
            this.PutInSpace = CastedCommand.PutInSpace;
            this.SpaceName = CastedCommand.SpaceName.Clone();
            this.BindToApp = CastedCommand.BindToApp;
            this.FilePath = CastedCommand.FilePath.Clone();
            this.FileExistsOption = CastedCommand.FileExistsOption;

            // Visibility is set first so the sections show or hide at once. ShowSpaces and
            // SetAppDefinition then load asynchronously and set visibility again after their
            // await.
            SetAvailabilityOfControls();
            ShowSpaces();
            SetAppDefinition();

        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // The ! binds before ==, so this is true exactly when the stored and shown values
            // differ.
            if (!CastedCommand.PutInSpace == this.PutInSpace)
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_PUTINSPACE, CastedCommand.PutInSpace, this.PutInSpace);
            }
            // The space name is recorded only while PutInSpace is on, matching Apply. With the box
            // off, the command keeps its earlier SpaceName.
            if (this.PutInSpace && !CastedCommand.SpaceName.Equals(this.SpaceName))
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_SPACENAME, CastedCommand.SpaceName, this.SpaceName);
            }
            if (!CastedCommand.BindToApp == this.BindToApp)
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_BINDTOAPP, CastedCommand.BindToApp, this.BindToApp);
            }
            // Same rule as the space name: the app definition is recorded and applied only while
            // BindToApp is on.
            if (this.BindToApp && !CastedCommand.AppDefinition.Equals(this.AppDefinition))
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_APPDEFINITION, CastedCommand.AppDefinition, this.AppDefinition);
            }
            if (!CastedCommand.FilePath.Equals(this.FilePath))
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_FILEPATH, CastedCommand.FilePath, this.FilePath);
            }
            if (CastedCommand.FileExistsOption != this.FileExistsOption)
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_FILEEXISTSOPTION, CastedCommand.FileExistsOption, this.FileExistsOption);
            }
        }

        public override void Apply()
        {
            CastedCommand.PutInSpace = this.PutInSpace;
            // When unchecked, SpaceName is left as it was, so re-checking later can restore it.
            if (this.PutInSpace)
            {
                CastedCommand.SpaceName = this.SpaceName;
            }
            CastedCommand.BindToApp = this.BindToApp;
            if (this.BindToApp)
            {
                CastedCommand.AppDefinition = this.AppDefinition;
            }
            CastedCommand.FilePath = this.FilePath;
            CastedCommand.FileExistsOption = this.FileExistsOption;
        }

        /// <summary>
        /// Dispose such that modeless QlikCloudAppSelector can be garbage collected
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.ctlApp.Dispose();
        }

        /// <summary>
        /// If something in the configuration of the QlikCloudDataConnector has changed, the ctlApp should
        /// bring the new situation to the QS Cloud Data Connection without changing the current app name in that control
        /// </summary>
        public override void UpdateDataConnector()
        {
            this.ctlApp.SetDataConnector(this.DataConnector, this.BindToApp);
            ShowSpaces();
        }

        /// <summary>
        /// Possibly hide controls and resize the parent grids
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // A message label appears only if its section is enabled and the label holds text.
            WpfUtil.SetVisibility(this.BindToApp && !String.IsNullOrEmpty(lblAppMessage.Text), lblAppMessage);
            WpfUtil.SetVisibility(this.PutInSpace && !String.IsNullOrEmpty(lblSpaceMessage.Text), lblSpaceMessage);
            WpfUtil.SetVisibility(this.PutInSpace, this.ctlSpaceName);
            WpfUtil.SetVisibility(this.BindToApp, this.ctlApp);
            this.GetActionContainer().Resize();
        }

        /// <summary>
        /// Create the list of Qlik Cloud spaces again
        /// </summary>
        private async void ShowSpaces()
        {
            // This is async void, so callers do not wait for it. Spaces are only fetched while
            // PutInSpace is on.
            if (this.PutInSpace)
            {
                await this.LoadSpacesAsync(ctlSpaceName, lblSpaceMessage);
                // Loading may have written lblSpaceMessage, so visibility is worked out again
                // afterwards.
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Show the app definition of the command in ctlApp
        /// </summary>
        private async void SetAppDefinition()
        {
            if (this.BindToApp)
            {
                // A clone is passed so that changes made in ctlApp do not reach the command before
                // Apply.
                await ctlApp.SetAppDefinition(CastedCommand.AppDefinition.Clone());
                SetAvailabilityOfControls();
            }
        }

        #endregion Methods

        #region Private properties

        private bool PutInSpace
        {
            // IsChecked.Value throws if IsChecked is null. This holds only while the checkbox
            // stays two-state.
            get { return this.chkPutInSpace.IsChecked.Value; }
            set { this.chkPutInSpace.IsChecked = value; }
        }

        private TypifiedText SpaceName
        {
            get { return ctlSpaceName.TypifiedText; }
            set { ctlSpaceName.TypifiedText = value; }
        }

        private bool BindToApp
        {
            get { return this.chkBindToApp.IsChecked.Value; }
            set { this.chkBindToApp.IsChecked = value; }
        }

        private QlikCloudAppDefinition AppDefinition
        {
            get { return this.ctlApp.AppDefinition; }
        }

        private TypifiedPath FilePath
        {
            get { return this.ctlFilePath.TypifiedPath; }
            set
            {
                // The path control is also given the column names of the first input.
                this.ctlFilePath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
            }
        }

        private QlikCloudFileExistsOption FileExistsOption
        {
            // The selected button index is cast to the enum. Index 0 means the enum value 0.
            get { return (QlikCloudFileExistsOption)rsFileExistsOption.SelectedIndex; }
            set { rsFileExistsOption.SelectedIndex =  (int)value; }
        }

        #endregion Private properties

        #region Control event handling

        /// <summary>
        /// Event handler for the ShowAppsSuccess event of ctlApp
        /// This allows to clean up messages which may have come from earlier errors
        /// </summary>
        private void ctlApp_ShowAppsSuccess(object sender, EventArgs e)
        {
            // Clearing the text hides lblAppMessage through SetAvailabilityOfControls.
            lblAppMessage.Text = String.Empty;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Event handler for the ShowAppsError event of ctlApp
        /// This allows un updated view of Error messages which may have ocurred while attempting to
        /// access Cloud Apps from within the embedded ctlApp control
        /// </summary>
        private void ctlApp_ShowAppsError(object sender, ExceptionEventArgs e)
        {
            lblAppMessage.ShowError(e.GetException(), null, String.Empty);
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Event handler for the chkPutInSpace.Checked etc events
        /// </summary>
        private void chkPutInSpace_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The section shows or hides before the space list is fetched.
            SetAvailabilityOfControls();
            ShowSpaces();
        }

        /// <summary>
        /// Event handler for the chkBindToApp.Checked etc events
        /// </summary>
        private void chkBindToApp_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            SetAppDefinition();
        }

        #endregion Control event handling
    }
}
