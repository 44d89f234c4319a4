/*
 * Modal dialog for editing a database connector through an embedded schemas control.
 * ShowConnectorDialog builds the window with the connector and its owner. When the schemas control
 * loads, it receives the connector and shows its properties. Connect validates the input, applies
 * it and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;

namespace Views;

internal sealed partial class DbConnectorDialog: DialogWindowBase {
   private DbDataConnectorBase dataConnector;

   public DbConnectorDialog() {
      InitializeComponent();
   }

   public DbDataConnectorBase DataConnector { get => dataConnector; set => dataConnector = value; }

   protected override void OnInitialized(EventArgs e) {
      base.OnInitialized(e);
      // Switching to manual sizing after initialization stops the window from resizing itself to
      // fit its content.
      SizeToContent = SizeToContent.Manual;
   }


   private void SchemasControl_Loaded(object sender, RoutedEventArgs e) {
      schemasControl.DataConnector = DataConnector;
      schemasControl.ShowProperties();
   }

   private void btnConnect_Click(object sender, RoutedEventArgs e) {
      // Invalid input leaves the dialog open and the connector untouched.
      if (!schemasControl.Validate(null)) {
         return;
      }
      schemasControl.Apply();
      DialogResult = true;
   }

   public static bool ShowConnectorDialog(DbDataConnectorBase dataConnector, Window owner) {
      var window = new DbConnectorDialog {
         DataConnector = dataConnector,
         Owner = owner
      };
      // A dialog closed without Connect returns false.
      return window.ShowDialog().GetValueOrDefault();
   }
}
