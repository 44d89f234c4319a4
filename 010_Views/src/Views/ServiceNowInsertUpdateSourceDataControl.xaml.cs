/*
 * Edits a ServiceNow update command: its system-id column, column mapping mode, result handling
 * option and manual field mappings. LoadProperties copies the command into the controls.
 * LoadParameters logs each difference between the controls and the command, and ApplyChanges
 * writes the control values back. Driver and text changes are kept in fields and passed on to the
 * mapping grid. The mode and option are stored as combo-box indices, so the order of the box items
 * must match the enum values.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.ServiceNow;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;

namespace Views
{
   internal sealed partial class ServiceNowCommandEditor : ServiceNowPageControlBase
   {
      private ServiceNowDriver mDriver;
      private TypifiedText mText;

      public ServiceNowCommandEditor(ServiceNowCommandBase commandCopy) : base(commandCopy)
      {
         InitializeComponent();

         // The null is cast to an array so the call binds to the overload that takes result
         // handling options.
         ResultHandlingBox.SetEnumOptionsExcept((ServiceNowResultHandlingOption[])null);
      }

      /// <summary>
      /// Hides the base method, and the cast throws if the command given to the constructor is not
      /// an update command.
      /// </summary>
      public new ServiceNowCommandUpdate GetCommand() => (ServiceNowCommandUpdate)base.GetCommand();


      public override void LoadProperties()
      {
         // The list of names includes the command's stored column, so it can be selected even if
         // it is missing from the first input.
         SysIdColumn.LoadItemsFromStrings(
            MetaDataset.GetKnownColumnNames((MetaDataset)((ActionBase)Action).FirstInput, GetCommand().SysIdColumnName),
            GetCommand().SysIdColumnName,
            false);
         SetColumnMappingMode(GetCommand().ColumnMappingMode);
         SetResultHandlingOption(GetCommand().ResultHandlingOption);
         FieldMappingGrid.LoadMappings(GetCommand().FieldMappings,
            GetFirstInput());
         // The driver and text are null until OnDriverChanged and OnTextChanged have run.
         FieldMappingGrid.SetDriver(mDriver);
         FieldMappingGrid.SetTableNameSource(mText);
         FieldMappingGrid.SetDataset(GetFirstInput());
         ShowOrHideColumnMappingControls();
      }

      public override void LoadParameters(NamedItemCollection editLogMessages)
      {
         if (SelectedSysIdColumn != GetCommand().SysIdColumnName)
         {
            editLogMessages.AddItem(GetCommand(), "SysIdColumnName", GetCommand().SysIdColumnName, SelectedSysIdColumn);
         }

         if (ColumnMappingMode != GetCommand().ColumnMappingMode)
         {
            editLogMessages.AddItem(GetCommand(), "ColumnMappingMode", GetCommand().ColumnMappingMode, ColumnMappingMode);
         }

         if (ResultHandlingOption != GetCommand().ResultHandlingOption)
         {
            editLogMessages.AddItem(GetCommand(), "ResultHandlingOption",
               GetCommand().ResultHandlingOption, ResultHandlingOption);
         }

         // In any mode other than Manual, grid edits are neither logged nor applied, and the
         // command keeps its previous mappings.
         if (ColumnMappingMode == ExportDbColumnMappingMode.Manual)
         {
            // The comparison is order-sensitive, so reordering the same pairs counts as a change.
            if (!FieldMappingGrid.BuildColumnMappings().SequenceEqual(
               GetCommand().FieldMappings, new NamePairComparer()))
            {
               editLogMessages.AddItem(GetCommand(), "FieldMappings",
                  GetCommand().FieldMappings, FieldMappingGrid.BuildColumnMappings());
            }
         }
      }

      public override void ApplyChanges()
      {
         GetCommand().SysIdColumnName = SelectedSysIdColumn;
         GetCommand().ColumnMappingMode = ColumnMappingMode;
         GetCommand().ResultHandlingOption = ResultHandlingOption;
         if (ColumnMappingMode == ExportDbColumnMappingMode.Manual)
         {
            GetCommand().FieldMappings = FieldMappingGrid.BuildColumnMappings();
         }
      }

      public override void OnTextChanged(TypifiedText text)
      {
         mText = text;
         FieldMappingGrid.SetTableNameSource(mText);
      }

      public override void OnDriverChanged(ServiceNowDriver driver)
      {
         mDriver = driver;
         FieldMappingGrid.SetDriver(mDriver);
      }

      public override void OnInitialized()
      {
         // Stops a grid load that was started before initialization ended.
         FieldMappingGrid.CancelPendingLoad();
      }

      /// <summary>
      /// Shows the manual mapping controls only in manual mapping mode.
      /// </summary>
      void ShowOrHideColumnMappingControls()
      {
         WpfUtil.SetVisibility(ColumnMappingMode == ExportDbColumnMappingMode.Manual, FieldMappingGrid);
         // The grid's visibility has just changed, so the action container is resized to fit.
         GetActionContainer().Resize();
      }

      void ColumnMappingModeChanged(object sender, StringEventArgs e)
      {
         ShowOrHideColumnMappingControls();
      }

      /// <summary>
      /// The key field column in the source data.
      /// </summary>
      string SelectedSysIdColumn => SysIdColumn.SelectedValue;

      /// <summary>
      /// A SelectedIndex of -1, meaning nothing is selected, casts to an undefined enum value.
      /// </summary>
      ExportDbColumnMappingMode ColumnMappingMode => (ExportDbColumnMappingMode)MappingModeBox.SelectedIndex;

      void SetColumnMappingMode(ExportDbColumnMappingMode colMappingMode)
      {
         MappingModeBox.SelectedIndex = (int)colMappingMode;
      }

      ServiceNowResultHandlingOption ResultHandlingOption =>
         (ServiceNowResultHandlingOption)ResultHandlingBox.SelectedIndex;

      void SetResultHandlingOption(ServiceNowResultHandlingOption actionType)
      {
         ResultHandlingBox.SelectedIndex = (int)actionType;
      }
   }
}
