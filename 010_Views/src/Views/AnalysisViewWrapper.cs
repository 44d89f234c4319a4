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

      /// <summary>
      /// The host's analysis object panel (the page of its filters editor), where this version keeps
      /// the charts and cross tables and their selection.
      /// </summary>
      private AnalysisWorkspaceView GetObjectPanel()
      {
         return this.GetAnalysisHost()._filtersEditor.GetAnalysisWorkspaceView();
      }

      protected override AnalysisView GetAnalysisView()
      {
         return this.GetAnalysisHost()?.GetAnalysisView();
      }

      protected override bool IsObjectSelected()
      {
         // With no host, reports that nothing is selected.
         return this.GetAnalysisHost() != null && this.GetObjectPanel().GetSelectedObject() != null;
      }

      /// <summary>
      /// Every request toggles the top panel before it acts on the object controller.
      /// </summary>
      protected override void OnDeleteRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().RemoveObject(this.GetObjectPanel().GetSelectedObject());
      }

      /// <summary>
      /// Refresh runs after the add so the list shows the new object.
      /// </summary>
      protected override void OnAddChartRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().AddChart();
         this.RefreshList();
      }

      protected override void OnAddCrossTableRequested()
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().AddCrossTable();
         this.RefreshList();
      }

      /// <summary>
      /// A row's properties button lands here (AnalysisObjectListControl.RefreshRows wires it so, as
      /// WorkspaceAnalysisHost reads it): the object is selected and its properties dialog shown; no
      /// delete call is made here.
      /// </summary>
      protected override void OnObjectDeleteRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().SetSelectedObject(analysisObject);
         this.GetObjectPanel().EditObjectPropertiesAsync();
      }

      /// <summary>
      /// A row's delete button lands here: the object is removed.
      /// </summary>
      protected override void OnObjectEditRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().SetSelectedObject(analysisObject);
         this.GetObjectPanel().RemoveObject(analysisObject);
      }

      protected override void OnObjectOpenRequested(AnalysisObject analysisObject)
      {
         this.GetAnalysisHost().ToggleTopPanel();
         this.GetObjectPanel().SetSelectedObject(analysisObject);
      }
   }
}
