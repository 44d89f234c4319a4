/*
 * Lets the user choose a directory and export either a computation or a catalog item into it. A
 * successful export raises ExportCompleted, shows a completion dialog and saves the directory as
 * the configured working directory, which the next view reads as its starting folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
   /// <summary>
   /// Interaction logic for Export.xaml
   /// </summary>
   internal sealed partial class ExportView : System.Windows.Controls.UserControl
   {
      private Morph.CSContracts.Catalog.CatalogItem m_catalog;
      private Morph.CSContracts.Computations.ComputationItem m_computation;

      public ExportView()
      {
         this.InitializeComponent();
         // Starts in the saved working directory, or in My Documents when none is configured.
         SetExportDirectory(!string.IsNullOrEmpty(global::Morph.Global.Configuration.WorkingDirectory) ? global::Morph.Global.Configuration.WorkingDirectory : System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments));
      }

      public Morph.CSContracts.Catalog.CatalogItem GetCatalogItem()
      {
         return m_catalog;
      }

      public void SetCatalogItem(Morph.CSContracts.Catalog.CatalogItem _Value)
      {
         m_catalog = _Value;
      }

      public Morph.CSContracts.Computations.ComputationItem GetComputationItem()
      {
         return m_computation;
      }

      public void SetComputationItem(Morph.CSContracts.Computations.ComputationItem _Value)
      {
         m_computation = _Value;
      }

      /// <summary>
      /// Stops without exporting if the path box rejects the chosen directory.
      /// </summary>
      private async void ExportButton_Click(object _Sender, RoutedEventArgs _RoutedEventArgs)
      {
         if (!PathBox.ValidatePath(true, null))
         {
            return;
         }
         string path;
         // A computation takes precedence when both a computation and a catalog item are set.
         if (m_computation != null)
         {
            path = await ExportService.ExportComputationAsync(m_computation, this.GetExportDirectory(), System.Windows.Window.GetWindow(this));
         }
         else
         {
            path = await ExportService.ExportCatalogAsync(m_catalog, this.GetExportDirectory(), System.Windows.Window.GetWindow(this));
         }

         // A null or empty path from the export service skips the event, the dialog and the
         // directory save.
         if (!string.IsNullOrEmpty(path))
         {
            // The event is raised before the modal completion dialog is shown.
            this.OnExportCompleted(System.EventArgs.Empty);
            Morph.ExportCompleteDialog.ShowExportCompleteDialog(path, "Export Complete", "The file is exported to:", null);
            global::Morph.Global.Configuration.WorkingDirectory = this.GetExportDirectory();
         }
      }

      private string GetExportDirectory()
      {
         return PathBox.GetSelectedDirectory();
      }

      private void SetExportDirectory(string _Path)
      {
         PathBox.SetSelectedDirectory(_Path);
      }

      public event EventHandler ExportCompleted;

      protected void OnExportCompleted(EventArgs e)
      {
         this.ExportCompleted?.Invoke(this, e);
      }
   }
}
