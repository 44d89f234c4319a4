/*
 * Edits an OData import action with the same flow as the Dataverse editor, but accepting either a
 * web-location connector or an OData connector. Two callbacks set in the constructor limit the
 * connector selector to the types in AllowedDataConnectorTypes. ShowPropertiesOverride loads the
 * action's connector and command type, builds or re-attaches the command page, then calls Connect.
 * Apply copies the connector definition clone, the command type and the page's import command back
 * to the action. GetPropertyChangesOverride records only changed values under constant keys, then
 * lets the page add its own, and the selection handlers do nothing while isRefreshing is set.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using Views;

namespace Morph.Actions;

/// <summary>
/// Interaction logic for ImportODataActionControl.xaml
/// </summary>
internal partial class ImportODataActionControl : ActionEditorBase
{
   /// <summary>
   /// Matching compares the exact runtime type, so a subclass of either listed type is not in the
   /// set and is rejected.
   /// </summary>
   private static readonly HashSet<Type> AllowedDataConnectorTypes = new HashSet<Type>
   {
      typeof(WebLocationDataConnector),
      typeof(MicrosoftODataConnector),
   };

   /// <summary>
   /// Typed as the common base because either allowed connector type may be selected; null when
   /// none is selected or the lookup threw.
   /// </summary>
   private DataConnectorBase _dataConnector = null;
   private ImportODataPageBase _commandControl = null;

   public ImportODataActionControl()
   {
      this.InitializeComponent();
      // Assigned after InitializeComponent, because ctlDataConnector exists only once the XAML has
      // been loaded.
      this.ctlDataConnector.ExternalIsMatchCallback = IsMatchingDataConnector;
      this.ctlDataConnector.ExternalMappingIsMatchCallback = IsMatchingDataConnectorMapping;
   }

   public ImportODataAction CastedAction => (ImportODataAction)(object)Action;

   public override void ShowPropertiesOverride()
   {
      ConnectorSelection.AutoSelectConnector<DataConnectorBase>(CastedAction.DataConnectorDefinition, false);
      InitializeConnectorList();
      // Rebuilds the page only when none exists or the combo's type differs from the action's;
      // otherwise OnPageAttached is called again on the existing page.
      if (_commandControl == null || this.CommandType != this.CastedAction.CommandType)
      {
         this.cboCommandType.Initialize<ImportODataCommandType>(this.CastedAction.CommandType, null);
         this.LoadCommandControl();
      }
      else
      {
         _commandControl.OnPageAttached();
      }

      Connect();
   }

   public override void SetInitialFocus()
   {
      this.cboCommandType.Focus();
   }

   public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
   {
      if (!this.DataConnectorDefinition.Equals(this.CastedAction.DataConnectorDefinition))
      {
         propertyChanges.AddItem(Constants.DataConnectionActions.DATA_CONNECTOR, this.CastedAction.DataConnectorDefinition, this.DataConnectorDefinition);
      }
      if (this.CommandType != this.CastedAction.CommandType)
      {
         propertyChanges.AddItem(Constants.DATA_ACTIONS_COMMAND_TYPE, this.CastedAction.CommandType, this.CommandType);
      }
      // The page adds its own changes through ApplyImportContext after the connector and
      // command-type checks.
      _commandControl?.ApplyImportContext(propertyChanges);
   }

   public override void Apply()
   {
      this.CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
      this.CastedAction.CommandType = this.CommandType;
      if (_commandControl != null)
      {
         // OnPageLoaded is called on the page before its import command is read into the action.
         _commandControl.OnPageLoaded();
         CastedAction.Command = _commandControl.GetImportCommand();
      }
   }

   private void SetAvailabilityOfControls()
   {
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage.Text), this.lblMessage);
      _commandControl?.OnDataChanged();
      this.Container.Resize();
   }

   private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
   {
      if (!this.isRefreshing)
      {
         Connect();
         RaisePropertyChanged(EventArgs.Empty);
      }
   }

   private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
   {
      this.Container.Resize();
   }

   /// <summary>
   /// Stops the old page's content watch and removes the page from the grid, then builds the page
   /// for the chosen type from the action's matching sub-object. The new page receives a connector
   /// factory, the container and an OnPageAttached call, and finally a content watch that reports
   /// changes through RaisePropertyChanged.
   /// </summary>
   private void LoadCommandControl()
   {
      if (_commandControl != null)
      {
         _commandControl.StopContentWatch();
         grid.Children.Remove(_commandControl);
      }

      if (this.CommandType == ImportODataCommandType.ImportEntities)
      {
         this._commandControl = new ImportFromODataControl(this.CastedAction.ImportEntities);
      }
      else if (this.CommandType == ImportODataCommandType.ImportEntity)
      {
         this._commandControl = new ImportODataEditor(this.CastedAction.ImportEntity);
      }
      else if (this.CommandType == ImportODataCommandType.ImportEntityAttributes)
      {
         this._commandControl = new ODataImportPage(this.CastedAction.ImportEntityAttributes);
      }
      if (this._commandControl != null)
      {
         WpfUtil.AddToGrid(this._commandControl, this.grid, 0, 4, 2, 1);
         // The factory resolves the connector at call time through GetDataConnectorForActionType
         // with both allowed types and the action, so the page follows later changes in the
         // selector.
         _commandControl.SetConnectorFactory(() => this.ctlDataConnector.GetDataConnectorForActionType<MicrosoftODataConnector, WebLocationDataConnector>(CastedAction));
         _commandControl.SetActionContainer(this.Container);
         _commandControl.OnPageAttached();
         _commandControl.StartContentWatch(RaisePropertyChanged);
      }
   }

   private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
   {
      if (!this.isRefreshing)
      {
         LoadCommandControl();
         this.Container.Resize();
      }
   }

   private bool Connect()
   {
      try
      {
         lblMessage.Text = string.Empty;

         // Fetched only as DataConnectorBase; the allowed types are restricted through the
         // selector's match callbacks.
         _dataConnector = ctlDataConnector.GetDataConnector<DataConnectorBase>();
         if (_dataConnector != null)
         {
            // OnPageUnloaded runs on the page only when a connector was obtained.
            _commandControl?.OnPageUnloaded();
            return true;
         }

         return false;
      }
      catch (Exception exc)
      {
         lblMessage.ShowError(exc, null, string.Empty);
         _dataConnector = null;
         return false;
      }
      finally
      {
         // Runs on success, on failure and after an exception alike.
         SetAvailabilityOfControls();
      }
   }

   private bool IsMatchingDataConnector(DataConnectorBase dataConnector)
   {
      // Throws NullReferenceException if dataConnector is null.
      var type = dataConnector.GetType();
      return AllowedDataConnectorTypes.Contains(type);
   }

   private bool IsMatchingDataConnectorMapping(ConnectorDefinition mapping)
   {
      return AllowedDataConnectorTypes.Contains(mapping.DataConnectorType);
   }

   private DataConnectorDefinition DataConnectorDefinition => this.ctlDataConnector.DataConnectorDefinition;
   private ImportODataCommandType CommandType
   {
      get => this.cboCommandType.SelectedEnumValue<ImportODataCommandType>();
      set => this.cboCommandType.SelectedValue = value;
   }

   private void InitializeConnectorList()
   {
      // Passes an empty class name together with a clone of the action's definition; which
      // connectors qualify is left to the match callbacks set in the constructor.
      this.ctlDataConnector.Initialize(string.Empty, GetProject(), CastedAction.DataConnectorDefinition.Clone());
   }
}
