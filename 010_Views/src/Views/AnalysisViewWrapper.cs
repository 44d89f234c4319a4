namespace Views
{
   using Morph.CSContracts.Analysis;

   /// <summary>
   /// Analysis object list that forwards its requests to the hosting analysis workspace.
   /// </summary>
   internal sealed class AnalysisViewWrapper : AnalysisObjectListControl
   {
      /// <summary>
      /// Null until SetAnalysisHost is called; only GetAnalysisView and IsObjectSelected tolerate a
      /// null host.
      /// </summary>
      private AnalysisWorkspace analysisHost;

      public AnalysisViewWrapper()
      {
      }

      public AnalysisWorkspace GetAnalysisHost()
      {
         return this.analysisHost;
      }

      public void SetAnalysisHost(AnalysisWorkspace host)
      {
         this.analysisHost = host;
      }

      protected override AnalysisView GetAnalysisView()
      {
         return this.GetAnalysisHost()?.GetAnalysisView();
      }

      protected override bool IsObjectSelected()
      {
         // With no host, reports that nothing is selected.
         return this.GetAnalysisHost()?.ObjectPanel.GetObjectController().HasSelection() ?? false;
      }

      /// <summary>
      /// Every request toggles the top panel before it acts on the object controller.
      /// </summary>
      protected override void OnDeleteRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().DeleteSelection();
      }

      /// <summary>
      /// Refresh runs after the add so the list shows the new object.
      /// </summary>
      protected override void OnAddChartRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().AddChart();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().Refresh();
      }

      protected override void OnAddCrossTableRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().AddCrossTable();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().Refresh();
      }

      /// <summary>
      /// This only selects the object and refreshes; no delete call is made here.
      /// </summary>
      protected override void OnObjectDeleteRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().SelectObject(analysisObject);
         this.GetAnalysisHost().ObjectPanel.GetObjectController().Refresh();
      }

      protected override void OnObjectEditRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().EditObject(analysisObject);
      }

      protected override void OnObjectOpenRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetAnalysisHost().ObjectPanel.GetObjectController().SelectObject(analysisObject);
      }
   }
}
