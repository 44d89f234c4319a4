/*
 * Provides the property editor for a ServiceNow table import command. It exposes that command with
 * its specific type, and takes part in the show, collect-changes and apply cycle of its base
 * editor. Every step in that cycle is an empty override, so no property is read or written.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using System.Windows;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using Morph.Wpf.Common;

namespace Views
{
  internal sealed partial class ServiceNowTablesEditor
  {
    public ServiceNowTablesEditor(Morph.CSContracts.Commands.ImportServiceNowCommandTables owner)
      : base(owner)
    {
      InitializeComponent();        
    }

    /// <summary>
    /// Casts the base editor's import command back to the ServiceNow tables command type passed to
    /// the constructor.
    /// </summary>
    public Morph.CSContracts.Commands.ImportServiceNowCommandTables GetCommand()
    {
      return (Morph.CSContracts.Commands.ImportServiceNowCommandTables)GetImportCommand();
    }

    #region UserControl Overrides

    public override void ShowProperties()
    {
      SetAvailabilityOfControls();
    }

    public override void GetPropertyChanges(NamedItemCollection change)
    {      
    }

    public override void Apply()
    {
     
    }

    public override void Connect()
    {
      
    }

    public override void SetAvailabilityOfControls()
    {
      
    }
    #endregion
  }
}
