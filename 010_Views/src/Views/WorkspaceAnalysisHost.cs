using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;

namespace Views
{
    /// <summary>
    /// Specific <see cref="AnalysisObjectListControl"/> for a <see cref="WorkspaceTableControl"/>.
    /// </summary>
    internal sealed class WorkspaceAnalysisHost : AnalysisObjectListControl
    {
        #region Private Fields
        WorkspaceTableControl m_workspaceTableControl;
        #endregion

        #region Public Methods
        public WorkspaceTableControl GetWorkspaceTable()
        {
            return m_workspaceTableControl;
        }

        public void SetWorkspaceTable(WorkspaceTableControl value)
        {
            m_workspaceTableControl = value;
        }

        public WorkAreaControl GetWorkAreaControl()
        {
            // Requires SetWorkspaceTable to have been called, since a null workspace table throws
            // NullReferenceException here.
            return GetWorkspaceTable().WorkArea;
        }
        #endregion

        #region Private Methods

        public Table Table => GetWorkspaceTable()?.Table;

        /// <summary>
        /// Gets the <see cref="AnalysisView"/>, if any, for the wrapped <see cref="Table"/>.
        /// </summary>
        protected override AnalysisView GetAnalysisView()
        {
            return Table?.AnalysisView;
        }

        /// <summary>
        /// Gets the value indicating whether or not the wrapping <see cref="WorkAreaControl"/> is in AnalysisMode.
        /// </summary>
        protected override bool CanEditObject()
        {
            // The ?. covers both a null workspace table and a null WorkArea.
            return GetWorkspaceTable()?.WorkArea?.AnalysisMode ?? false;
        }

        /// <summary>
        /// Gets a value indicating whether or not the underlying <see cref="WorkspaceTableControl"/> can paste an analysis object.
        /// </summary>
        protected override bool IsObjectSelected()
        {
            return GetWorkspaceTable()?.CanPasteAnalysisObject ?? false;
        }

        /// <summary>
        /// Pastes an <see cref="AnalysisObject"/> as a new <see cref="AnalysisView"/> on the associated <see cref="WorkspaceTableControl"/>.
        /// </summary>
        protected override void OnDeleteRequested()
        {
            // Each request first leaves diagram mode. It then goes to the analysis panel's control
            // in analysis mode and straight to the workspace table otherwise.
            if (GetWorkAreaControl().DiagramMode)
            {
                GetWorkAreaControl().AppControl.SwitchFromDiagramMode();
            }

            if (GetWorkAreaControl().AnalysisMode)
            {
                // The analysis objects panel is shown before the panel's control is called.
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().PasteAnalysisObject();
            }
            else
            {
                GetWorkspaceTable().PasteAnalysisObject();
            }
        }

        /// <summary>
        /// Invoked when the associated user interface wants to create a new chart <see cref="AnalysisObject"/>, as a new <see cref="AnalysisView"/>.
        /// </summary>
        protected override void OnAddChartRequested()
        {
            if (GetWorkAreaControl().DiagramMode)
            {
                GetWorkAreaControl().AppControl.SwitchFromDiagramMode();
            }

            if (GetWorkAreaControl().AnalysisMode)
            {
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().NewChart();
            }
            else
            {
                GetWorkspaceTable().AddChart(null);
            }
        }

        /// <summary>
        /// Invoked when the associated user interface wants to create a new cross-table <see cref="AnalysisObject"/>, as a new <see cref="AnalysisView"/>.
        /// </summary>
        protected override void OnAddCrossTableRequested()
        {
            if (GetWorkAreaControl().DiagramMode)
            {
                GetWorkAreaControl().AppControl.SwitchFromDiagramMode();
            }

            if (GetWorkAreaControl().AnalysisMode)
            {
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().NewCrossTab();
            }
            else
            {
                GetWorkspaceTable().AddCrossTable(null);
            }
        }

        /// <summary>
        /// Invoked when the associated user interface wants to set an <see cref="AnalysisObject"/> as the Active <see cref="AnalysisView"/> for this <see cref="WorkspaceTableControl"/>.
        /// </summary>
        protected override void OnObjectOpenRequested(AnalysisObject analysisObject)
        {
            if (GetWorkAreaControl().DiagramMode)
            {
                GetWorkAreaControl().AppControl.SwitchFromDiagramMode();
            }

            if (GetWorkAreaControl().AnalysisMode)
            {
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().SetAnalysisContent(analysisObject);
            }
            else
            {
                GetWorkspaceTable().SetView(analysisObject);
            }
        }

        /// <summary>
        /// Invoked when the associated user interface wants to focus on the view of an <see cref="AnalysisObject"/> on this <see cref="WorkspaceTableControl"/>.
        /// </summary>
        protected override void OnObjectDeleteRequested(AnalysisObject analysisObject)
        {
            // This does not leave diagram mode, and outside analysis mode it does nothing.
            if (GetWorkAreaControl().AnalysisMode)
            {
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().SetAnalysisContent(analysisObject);
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().FocusOnAnalysisContent();
            }
        }

        /// <summary>
        /// Callback method for when the underlying interface wants to remove an <see cref="AnalysisObject"/> from the underlying <see cref="WorkspaceTableControl"/> instance.
        /// </summary>
        protected override void OnObjectEditRequested(AnalysisObject analysisObject)
        {
            if (GetWorkAreaControl().DiagramMode)
            {
                GetWorkAreaControl().AppControl.SwitchFromDiagramMode();
            }

            if (GetWorkAreaControl().AnalysisMode)
            {
                GetWorkAreaControl().ShowAnalysisObjectsPanel();
                GetWorkAreaControl().AnalysisPanel.TableViewAnalysisControl().RemoveAnalysisObject(analysisObject);
            }
            else
            {
                GetWorkspaceTable().RemoveAnalysisObject(analysisObject);
            }
        }
        #endregion
    }
}
