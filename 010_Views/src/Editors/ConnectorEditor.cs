/*
 * Lets the user pick a data connector type, edit that connector's name, note and type-specific
 * settings, and then save or test it. The list set through SetConnectorTypes fills the type combo
 * box when the control loads. Choosing a different type creates a new connector and a matching
 * child editor, which enables the buttons. Saving validates the input, copies the name and note
 * into the edited connector, inserts it into the repository and raises ConnectorSaved. Testing and
 * data queries use a separate connector built from the child editor's values, and errors from the
 * handlers go out through ErrorRaised.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;

namespace Editors
{
   #region class ConnectorEditor

   /// <summary>
   /// User control to view and edit the name and note of a data connector and its connection 
   /// and source or destination properties.
   /// </summary>
   internal sealed partial class ConnectorEditor : UserControl
   {
      /// <summary>
      /// Connector that save writes to the repository; it is replaced whenever a different type is
      /// selected, so earlier edits to it are dropped.
      /// </summary>
      private DbDataConnectorBase _dataConnector;
      /// <summary>
      /// Type-specific child editor, null until the first type is selected; UpdateSensitivityOfUI
      /// keeps both buttons disabled while it is null.
      /// </summary>
      private global::ConnectorEditor _dataConnectorUserControl;

      /// <summary>
      /// Read only in the Loaded handler, so it must be set before the control loads for the combo
      /// box to show any types.
      /// </summary>
      private List<ConnectorInfo> _connectorDescriptors;

      public ConnectorEditor()
      {
         InitializeComponent();
      }

      public List<ConnectorInfo> GetConnectorTypes()
      {
         return _connectorDescriptors;
      }

      public void SetConnectorTypes(List<ConnectorInfo> value)
      {
         _connectorDescriptors = value;
      }

      #region Event handling

      private void UserControl_Loaded(object aSender, EventArgs aEventArgs)
      {
         typeComboBox.ItemsSource = GetConnectorTypes();
         UpdateSensitivityOfUI();
      }

      private void CboDataConnectorToAdd_SelectionChanged(object aSender, SelectionChangedEventArgs e)
      {
         try
         {
            if (SelectedDataConnectorType == null)
               return;

            // Reselecting the current type keeps the connector and its edits. Switching from type
            // A to B and back to A creates a fresh A connector each time.
            if (_dataConnector == null || _dataConnector.GetType() != SelectedDataConnectorType)
            {
               // SetConnector must run first because CreateUserControlFromProvider passes
               // _dataConnector to the new child editor.
               SetConnector(DbDataConnectorBase.Create(SelectedDataConnectorType.Name));
               CreateUserControlFromProvider();
               UpdateSensitivityOfUI();
            }
         }
         catch (Exception ex)
         {
            RaiseError(ex);
         }
      }

      private void BtnTestConnection_Click(object aSender, RoutedEventArgs e)
      {
         try
         {
            // The whole panel is disabled while the test runs. TestConnection is async void, so it
            // enables the panel again when it finishes and reports its own exceptions.
            IsEnabled = false;

            TestConnection();
         }
         catch (Exception ex)
         {
            IsEnabled = true;
            RaiseError(ex);
         }
      }

      private void BtnDefineExtraProperties_Click(object aSender, RoutedEventArgs e)
      {
         try
         {
            // ConnectorSaved is raised only when validation and the repository insert both
            // succeed.
            if (ExtraPropertiesAreSaved())
               RaiseConnectorSaved(new ItemEventArgs(_dataConnector));
         }
         catch (Exception ex)
         {
            RaiseError(ex);
         }
      }

      #endregion

      /// <summary>
      /// The child editor is hosted before it gets the data callback and the connector, and
      /// ShowProperties is called last.
      /// </summary>
      private void CreateUserControlFromProvider()
      {
         var dataConnectorProvider = ConnectorRegistry.yd(SelectedDataConnectorType);
         _dataConnectorUserControl = (global::ConnectorEditor)Activator.CreateInstance(dataConnectorProvider.cpi());
         _dataConnectorUserControl.Margin = new Thickness(0, 10, 0, 10);
         contentHost.Content = _dataConnectorUserControl;

         _dataConnectorUserControl.__ndbda487d6eeed27ba2f5304b(GetDataProviderFromUI);
         _dataConnectorUserControl.ajt(_dataConnector);
         _dataConnectorUserControl.ShowProperties();
      }

      private async Task<List<string>> GetDataProviderFromUI()
      {
         List<string> result = new List<string>();
         // A throwaway connector is filled from the child editor, so a data query never changes
         // _dataConnector.
         DbDataConnectorBase dataConnector = DbDataConnectorBase.Create(SelectedDataConnectorType.Name);
         dataConnector.Repository = AppActions.iim();
         _dataConnectorUserControl.ApplyTo(dataConnector);

         BusyIndicator.act("Retrieving data result, this may take a while...", 500);

         try
         {
            // The query runs on a pool thread to keep the UI responsive. If it throws, the
            // exception reaches the caller after the busy indicator has been ended.
            result = await Task.Run(() => dataConnector.GetProviderQueryResult(TextBoxUtils.NullText));
         }
         finally
         {
            BusyIndicator.act();
         }
         return result;
      }

      private async void TestConnection()
      {
         try
         {
            // Passing true skips the name check, so a connector can be tested before it has a
            // name.
            if (!ExtraPropertiesAreSaved(true))
               return;

            BusyIndicator.act("Testing connection, this may take a while...", 500);

            string errorMessage = string.Empty;

            try
            {
               // A separate connector is used so that testing does not alter the connector being
               // edited.
               DbDataConnectorBase dataConnector = DbDataConnectorBase.Create(SelectedDataConnectorType.Name);
               dataConnector.Repository = AppActions.iim();
               _dataConnectorUserControl.ApplyTo(dataConnector);
               errorMessage = await Task.Run(() => dataConnector.TestConnection());
            }
            finally
            {
               // The finally block ends the busy indicator even when the test throws.
               BusyIndicator.act();
            }

            // A null or empty message from TestConnection counts as success.
            if (string.IsNullOrEmpty(errorMessage))
               MessageBoxUtil.InformationMessageBox("Connection without errors.");
            else
               MessageBoxUtil.ErrorMessageBox("Connection faced the following problems:\r\n" + errorMessage);
         }
         catch (Exception ex)
         {
            RaiseError(ex);
         }
         finally
         {
            IsEnabled = true;
         }
      }

      private bool ExtraPropertiesAreSaved()
      {
         if (!ExtraPropertiesAreSaved(false))
            return false;

         // Name and note are trimmed by their properties, so a name entered as "  Sales " is
         // stored as "Sales".
         _dataConnector.Name = ConnectionName;
         _dataConnector.Note = Note;
         _dataConnectorUserControl.__n2a65e2770fc435003a72ff29();

         try
         {
            AppActions.iim().Insert(_dataConnector, true);
            // After the insert, SharedDataConnectors is refreshed from the repository's
            // collection.
            AppActions.iij().SharedDataConnectors = AppActions.iim().GetDataConnectorCollection();
            ErrorLogger.brn(_dataConnector.Name, true);
            return true;
         }
         catch (Exception ex)
         {
            // On a constraint violation, focus moves to the name box; other failures show the
            // exception message. Both cases return false.
            if (DataConnectorRepository.IsConstraintViolationException(ex))
            {
               nameTextBox.Focus();
               MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272393971));
            }
            else
            {
               MessageBoxUtil.ErrorMessageBox(ex.Message);
            }
            return false;
         }
      }

      private bool ExtraPropertiesAreSaved(bool aTestWithoutName)
      {
         // The name is checked only when aTestWithoutName is false. The child editor's Validate
         // always runs.
         if (!aTestWithoutName && !ValidationHelper.cbe(nameTextBox, "A name for the data connection", false, null))
            return false;

         if (!_dataConnectorUserControl.Validate(null))
            return false;

         return true;
      }

      private void UpdateSensitivityOfUI()
      {
         saveButton.IsEnabled = _dataConnectorUserControl != null;
         // Both buttons are enabled exactly when a child editor exists.
         actionButton.IsEnabled = saveButton.IsEnabled;
      }

      private Type SelectedDataConnectorType
      {
         get
         {
            // This is null when nothing is selected, and the selection handler returns early in
            // that case.
            return (Type)typeComboBox.SelectedValue;
         }
      }

      private void SetSelectedDataConnectorType(Type value)
      {
         typeComboBox.SelectedValue = value;
      }

      private string ConnectionName
      {
         get
         {
            return nameTextBox.Text.Trim();
         }
      }

      private void SetConnectionName(string value)
      {
         nameTextBox.Text = value;
      }

      private string Note
      {
         get
         {
            return noteTextBox.Text.Trim();
         }
      }

      private void SetNote(string value)
      {
         noteTextBox.Text = value;
      }

      public string MessageText
      {
         get
         {
            return messagePanel.Text;
         }
         set
         {
            messagePanel.Text = value;
            // The message panel is hidden when the text is null or empty.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(value), messagePanel);
         }
      }

      public bool ExpandedLayout
      {
         set
         {
            WpfUtil.SetVisibility(value, expandButton);
            // When true, the expand button is shown, the save button reads "OK" and the buttons
            // are centred. When false, the expand button is hidden, it reads "Close" and they
            // align left.
            saveButton.Content = value ? "OK" : "Close";
            buttonPanel.HorizontalAlignment = value ? HorizontalAlignment.Center : HorizontalAlignment.Left;
         }
      }

      public DbDataConnectorBase GetConnector()
      {
         return _dataConnector;
      }

      public void SetConnector(DbDataConnectorBase value)
      {
         _dataConnector = value;
         // The content host is hidden whenever no connector is set.
         WpfUtil.SetVisibility(_dataConnector != null, contentHost);
      }

      #region events

      public event ItemEventHandler ConnectorSaved;

      public event ErrorHandler<Exception> ErrorRaised;


      protected void RaiseConnectorSaved(ItemEventArgs e)
      {
         // The event is raised only when there are subscribers; otherwise nothing happens.
         if (ConnectorSaved != null)
            ConnectorSaved(this, e);
      }

      protected void RaiseErrorRaised(ErrorEventArgs<Exception> e)
      {
         if (ErrorRaised != null)
            ErrorRaised(this, e);
      }

      protected void RaiseError(Exception ex)
      {
         RaiseErrorRaised(new ErrorEventArgs<Exception>(ex));
      }


      #endregion
   }

   #endregion
}
