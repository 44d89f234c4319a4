/*
 * Edits a Dataverse import action using a connector selector, a command-type combo box and a
 * command editor that is swapped in the grid. ShowPropertiesOverride loads the action's connector
 * definition and command type into these controls, builds or reloads the command editor, then
 * calls Connect. Apply writes the selected connector definition (as a clone), the command type and
 * the editor's command back to the action. GetPropertyChangesOverride reports only the values that
 * differ from the action. The selection handlers react only while isRefreshing is false, so
 * programmatic updates don't trigger reconnects or editor rebuilds.
 */
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using Views;

namespace Morph.Actions;

/// <summary>
/// Interaction logic for ImportMicrosoftDataverseActionControl.xaml
/// </summary>
internal partial class ImportMicrosoftDataverseActionControl : ActionEditorBase
{
   /// <summary>
   /// Set by Connect; null when no connector is selected or when getting one threw.
   /// </summary>
   private MicrosoftDataverseDataConnector _dataConnector = null;
   /// <summary>
   /// Editor for the current command type; LoadCommandControl replaces it whenever the type
   /// changes.
   /// </summary>
   private ImportDataverseControlBase _commandControl = null;

   public ImportMicrosoftDataverseActionControl()
   {
      this.InitializeComponent();
   }

   /// <summary>
   /// Throws InvalidCastException if Action is not an ImportMicrosoftDataverseAction.
   /// </summary>
   public ImportMicrosoftDataverseAction CastedAction => (ImportMicrosoftDataverseAction)(object)Action;

   public override void ShowPropertiesOverride()
   {
      ConnectorSelection.AutoSelectConnector<MicrosoftDataverseDataConnector>(CastedAction.DataConnectorDefinition, false);
      // The selector receives Clone() of the definition rather than the action's own instance, and
      // Apply writes back a clone the same way.
      ctlDataConnector.Initialize(MicrosoftDataverseDataConnector.ClassName, GetProject(), CastedAction.DataConnectorDefinition.Clone());
      // The editor is rebuilt only when none exists or the combo's current type differs from the
      // action's; otherwise the existing editor stays in the grid and just reloads its content.
      if (_commandControl == null || this.CommandType != this.CastedAction.CommandType)
      {
         this.cboCommandType.Initialize<ImportMicrosoftDataverseCommandType>(this.CastedAction.CommandType, null);
         this.LoadCommandControl();
      }
      else
      {
         _commandControl.LoadContent();
      }
      Connect();
   }

   public override void SetInitialFocus()
   {
      this.cboCommandType.Focus();
   }

   public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
   {
      // Each check compares the UI value with the action's stored value and records the old and
      // new values only when they differ; the command editor then adds its own changes.
      if (!this.DataConnectorDefinition.Equals(this.CastedAction.DataConnectorDefinition))
      {
         propertyChanges.AddItem(nameof(ImportMicrosoftDataverseAction.DataConnectorDefinition), this.CastedAction.DataConnectorDefinition, this.DataConnectorDefinition);
      }
      if (this.CommandType != this.CastedAction.CommandType)
      {
         propertyChanges.AddItem(nameof(ImportMicrosoftDataverseAction.CommandType), this.CastedAction.CommandType, this.CommandType);
      }
      _commandControl?.GetPropertyChanges(propertyChanges);
   }

   public override void Apply()
   {
      this.CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
      this.CastedAction.CommandType = this.CommandType;
      if (_commandControl != null)
      {
         _commandControl.ShowProperties();
         CastedAction.Command = _commandControl.GetCommand();
      }
   }

   private void SetAvailabilityOfControls()
   {
      // The message label is visible only while it holds text, which Connect sets only when it
      // catches an exception.
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage.Text), this.lblMessage);
      _commandControl?.RefreshView();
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
   /// Stops the old editor's action host and removes it from the grid, then builds the editor for
   /// the selected type from the action's matching sub-object. The new editor is placed in the grid
   /// and receives, in order, a connector factory, the container, a LoadContent call and finally a
   /// host that reports changes through RaisePropertyChanged.
   /// </summary>
   private void LoadCommandControl()
   {
      if (_commandControl != null)
      {
         _commandControl.StopActionHost();
         grid.Children.Remove(_commandControl);
      }

      if (this.CommandType == ImportMicrosoftDataverseCommandType.ImportEntities)
      {
         this._commandControl = new DataverseImportEditor(this.CastedAction.ImportEntities);
      }
      else if (this.CommandType == ImportMicrosoftDataverseCommandType.ImportEntity)
      {
         this._commandControl = new ImportMicrosoftDataverseCommandPage(this.CastedAction.ImportEntity);
      }
      else if (this.CommandType == ImportMicrosoftDataverseCommandType.ImportEntityAttributes)
      {
         this._commandControl = new DataverseImportView(this.CastedAction.ImportEntityAttributes);
      }
      if (this._commandControl != null)
      {
         WpfUtil.AddToGrid(this._commandControl, this.grid, 0, 3, 2, 1);
         // A factory rather than a connector instance, so the editor gets whichever connector is
         // selected at the moment it calls.
         _commandControl.SetConnectorFactory(() => ctlDataConnector.GetDataConnector<MicrosoftDataverseDataConnector>());
         _commandControl.SetActionContainer(this.Container);
         _commandControl.LoadContent();
         _commandControl.StartActionHost(RaisePropertyChanged);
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

   /// <summary>
   /// Returns true only when a connector was obtained; any exception is shown in lblMessage and
   /// clears _dataConnector.
   /// </summary>
   private bool Connect()
   {
      try
      {
         lblMessage.Text = string.Empty;

         _dataConnector = ctlDataConnector.GetDataConnector<MicrosoftDataverseDataConnector>();
         if (_dataConnector != null)
         {
            // The editor's Apply runs only once a connector exists.
            _commandControl?.Apply();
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
         // Runs on success, on failure and after an exception, so label visibility and layout are
         // always refreshed.
         SetAvailabilityOfControls();
      }
   }

   private DataConnectorDefinition DataConnectorDefinition => this.ctlDataConnector.DataConnectorDefinition;
   private ImportMicrosoftDataverseCommandType CommandType
   {
      get => this.cboCommandType.SelectedEnumValue<ImportMicrosoftDataverseCommandType>();
      set => this.cboCommandType.SelectedValue = value;
   }
}
