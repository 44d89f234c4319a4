/*
 * Builds, places and removes the dependency overlays of a module diagram. HighlightDependencies
 * clears earlier overlays and fetches the module's path, connector, call and external program
 * dependencies once. It then creates one connector control per action whose table sits in a chosen
 * group, puts its visuals on that group's canvas and records it in _routingLines.
 * ArrangeHighlights stacks lines into levels per group and route, then sends paths behind the
 * other visuals. The dependency mode decides which groups are touched, and the clear, remove and
 * refresh methods all work from the same recorded list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Morph;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Engine;
using Morph.Workflow.ModuleDiagram;

/// <summary>Draws the path, connector, call and external program dependencies of the tables
/// of a ModuleDiagramControl onto the canvases of its GroupControls</summary>
internal sealed class DependencyHighlighter
{
    #region Fields

    /// <summary>
    /// Supplies the groups, tables and module that are read; it is never replaced after
    /// construction.
    /// </summary>
    private readonly ModuleDiagramControl _moduleDiagram;
    /// <summary>
    /// Decides what FindMatchingGroupControls returns; it holds the enum's default until
    /// SetDependencyMode is called.
    /// </summary>
    private ModuleDiagramDependencyMode _diagramDependencyMode;
    /// <summary>
    /// Every connector drawn so far. This list is the only record used to take visuals off the
    /// canvases.
    /// </summary>
    private List<DependencyConnectorBase> _routingLines = new List<DependencyConnectorBase>();
    /// <summary>
    /// Supplies the vertical step (GetLimit) and horizontal extent (GetExtent) used in layout, and
    /// is passed to each new connector.
    /// </summary>
    private SizeProfile _dimensions = SizeProfile.GetNormalProfile();

    #endregion

    #region Constructors

    public DependencyHighlighter(ModuleDiagramControl diagramControl)
    {
        _moduleDiagram = diagramControl;
    }

    #endregion

    #region Methods

    #region Routing and Layouts

    public void HighlightDependencies()
    {
        // Earlier overlays are removed first so that repeated calls don't stack duplicate visuals.
        ClearHighlights();

        // if relying on this to ever give us actual sizes, the content must be within bounds
        _moduleDiagram.UpdateLayout();

        // When the mode yields no groups, the method returns with the old highlights already
        // cleared, so nothing is shown.
        var groupsToCheck = FindMatchingGroupControls();
        if ( CollectionUtil.IsListNullOrEmpty(groupsToCheck) )
        {
            return;
        }

        //Get dependency collections once rather than per table
        var moduleModel = new Model(_moduleDiagram.Module);
        var pathDependencies = ModelDependencies.GetPathsForModule(
            moduleModel,
            _moduleDiagram.Module);
        var connectorDependencies = ModelDependencies.GetConnectorsForModule(
            DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),
            moduleModel,
            _moduleDiagram.Module);
        var callDependencies = ModelDependencies.GetCallsForModule(
            moduleModel,
            _moduleDiagram.Module);
        var programDependencies = ModelDependencies.GetExternalProgramsForModule(
            moduleModel,
            _moduleDiagram.Module);

        DependencyConnectorBase nextModel;
        foreach ( var group in groupsToCheck )
        {
            var tableControlsInGroup = group.TableControls.ToList();
            foreach ( var tableControl in tableControlsInGroup )
            {
                var table = tableControl.Table;

                // Path dependencies for table
                foreach ( var dependency in pathDependencies )
                {
                    // One connector is made per matching action, so a table with several actions
                    // in one dependency gets several connectors.
                    foreach ( var action in dependency.Actions.Where(a => a.Table == table) )
                    {
                        nextModel = new PathDependencyMenuControl(tableControl, action, dependency, GetLayoutStyle());
                        CreateVisualDependency(nextModel);
                    }
                }

                // Connector dependencies for table
                foreach ( var dependency in connectorDependencies )
                {
                    foreach ( var action in dependency.Actions.Where(a => a.Table == table) )
                    {
                        nextModel = new ConnectorDependencyPanel(tableControl, action, dependency, GetLayoutStyle());
                        CreateVisualDependency(nextModel);
                    }
                }

                // Call dependencies for table
                foreach ( var dependency in callDependencies )
                {
                    foreach ( var action in dependency.Actions.Where(a => a.Table == table) )
                    {
                        nextModel = new CallDependencyContextMenu(tableControl, action, dependency, GetLayoutStyle());
                        CreateVisualDependency(nextModel);
                    }
                }

                // External Program dependencies for table
                foreach ( var dependency in programDependencies )
                {
                    foreach ( var action in dependency.Actions.Where(a => a.Table == table) )
                    {
                        nextModel = new ProgramDependencyControl(tableControl, action, dependency, GetLayoutStyle());
                        CreateVisualDependency(nextModel);
                    }
                }
            }
        }

        // Layout runs only after every connector exists, so lines in the same group can be spaced
        // against each other.
        ArrangeHighlights();
    }

    public void ArrangeHighlights()
    {
        // if relying on this to ever give us actual sizes, the content must be within bounds
        _moduleDiagram.UpdateLayout();

        var groupsToCheck = FindMatchingGroupControls();
        if ( CollectionUtil.IsListNullOrEmpty(groupsToCheck) )
        {
            return;
        }

        // Lines of each group are spread out separately for the upper and the lower route
        foreach ( var group in groupsToCheck )
        {
            // Connectors are tied to a group through GetGroup. Upper and lower routes are spaced
            // independently, so lines on different routes never push each other to a higher level.
            var lines = _routingLines.Where(m => m.GetGroup() == group.Group);

            var frontDependencies = lines.Where(a => a.UsesUpperRoute()).ToList();
            ShiftLinesAwayFromEachOther(frontDependencies);

            var backDependencies = lines.Where(a => !a.UsesUpperRoute()).ToList();
            ShiftLinesAwayFromEachOther(backDependencies);
        }

        UpdateZOrder();
    }

    /// <summary>
    /// Gives each line a level (1, 2, ...) so that labels don't overlap, scanning greedily from the
    /// rightmost action leftward.
    /// </summary>
    private void ShiftLinesAwayFromEachOther(List<DependencyConnectorBase> dependenciesToEffect)
    {
        // Sorting by action X descending means each line is placed to the left of those already
        // placed.
        dependenciesToEffect = dependenciesToEffect.OrderByDescending(a => a.GetActionX())
            .ToList();

        // keep track of spaces available on the left for the lines so they don't interfere with each other
        var parentLefts = new List<double>();
        // For each line, picks the first level whose last-used left edge lies far enough right to
        // fit this line's label, the extent and a 10-unit gap; if no level fits, it opens a new
        // one.
        for ( int i = 0; i <= dependenciesToEffect.Count - 1; i++ )
        {
            int lineNumber = 1;
            int j;

            double possibleLeft = dependenciesToEffect[i].GetActionX() - 10;
            var labelWidthAndSpaceToDraw = dependenciesToEffect[i].GetLabelBorder().ActualWidth
                                           + GetLayoutStyle().GetExtent();
            bool shiftLines = false;
            for ( j = 0; j <= parentLefts.Count - 1; j++ )
            {
                // Example: with extent 20, label width 50 and action X 200, possibleLeft is 190
                // and the test needs 190+50+20+10 = 270 < parentLefts[j]. A level whose last left
                // is 300 is reused; one at 250 is not.
                if ( possibleLeft + labelWidthAndSpaceToDraw + 10 < parentLefts[j] )
                {
                    lineNumber = j + 1;
                    shiftLines = true;
                    break;
                }
            }

            if ( !shiftLines )
            {
                lineNumber = parentLefts.Count + 1;
            }

            // Deeper levels sit lower: level 3 with a limit of 15 puts the line bottom at 45.
            var lineBottomPointY =
                lineNumber * GetLayoutStyle().GetLimit();

            dependenciesToEffect[i]
                .UpdatePath(lineBottomPointY);

            // The chosen level now starts at this line's left edge, so later lines, which lie
            // further left, are checked against it.
            if ( parentLefts.Count >= lineNumber )
            {
                parentLefts[lineNumber - 1] = possibleLeft;
            }
            else
            {
                parentLefts.Add(possibleLeft);
            }
        }
    }

    public void UpdateZOrder()
    {
        foreach ( var m in _routingLines )
        {
            foreach ( var frameworkElement in m.GetVisualElements() )
            {
                if ( frameworkElement is Path )
                {
                    // Paths go to the background, everything else on top
                    Panel.SetZIndex(frameworkElement, 0);
                }
                else
                {
                    Panel.SetZIndex(frameworkElement, int.MaxValue);
                }
            }
        }
    }

    public void ClearHighlights()
    {
        // Each element is taken off the canvas its connector reports, then the list is emptied.
        foreach ( var model in _routingLines )
        {
            foreach ( var frameworkElement in model.GetVisualElements() )
            {
                model.GetCanvas().Children.Remove(frameworkElement);
            }
        }

        _routingLines.Clear();
    }

    public List<DependencyConnectorBase> GetHighlightsForGroup(GroupControl group)
    {
        // Matches by canvas rather than by group, unlike ArrangeHighlights, which compares
        // GetGroup.
        return _routingLines.Where(m => m.GetCanvas() == group.canvas)
            .ToList();
    }

    /// <summary>
    /// Removes every other connector of the same dependency through the connector itself. Those
    /// connectors stay in _routingLines.
    /// </summary>
    public void RemoveHighlightsFor(ModelDependency dependency, DependencyConnectorBase routingModelToKeep)
    {
        var keep = dependency;
        var routingModelToDestroy = _routingLines.Where(m => m.GetDependency() == keep)
            .Except(new List<DependencyConnectorBase> { routingModelToKeep });
        foreach ( var m in routingModelToDestroy )
        {
            m.RemoveFromCanvasAndClear();
        }
    }

    public void RefreshAll()
    {
        foreach ( var m in _routingLines )
        {
            m.Refresh();
        }
    }

    public void RefreshExcept(DependencyConnectorBase routingModelToKeepSelected)
    {
        // Unlike RefreshAll, a null argument refreshes nothing at all.
        if ( routingModelToKeepSelected == null )
        {
            return;
        }

        foreach ( var m in _routingLines.Where(m => m != routingModelToKeepSelected) )
        {
            m.Refresh();
        }
    }

    private List<GroupControl> FindMatchingGroupControls()
    {
        List<GroupControl> groupControls = null;
        // Any other mode, or SelectedGroup with no selection, leaves the result null, which both
        // callers treat as nothing to draw.
        if ( GetDependencyMode() == ModuleDiagramDependencyMode.All )
        {
            groupControls = _moduleDiagram.GroupControls.ToList();
        }
        else if ( GetDependencyMode() == ModuleDiagramDependencyMode.SelectedGroup
                  && _moduleDiagram.SelectedGroupControl != null)
        {
            groupControls = new List<GroupControl>
            {
                _moduleDiagram.SelectedGroupControl,
            };
        }

        return groupControls;
    }

    #endregion

    private void CreateVisualDependency(DependencyConnectorBase dependencyRoutingModel)
    {
        // draw the models
        foreach ( var frameworkElement in dependencyRoutingModel.GetVisualElements() )
        {
            // Visuals go onto the canvas the connector reports, so the connector decides which
            // group shows it.
            dependencyRoutingModel.GetCanvas().Children.Add(frameworkElement);
        }

        // save the model
        _routingLines.Add(dependencyRoutingModel);
    }

    #endregion

    #region Properties

    public List<DependencyConnectorBase> GetHighlights()
    {
        // Returns the live list rather than a copy, so changes a caller makes affect what
        // ClearHighlights and ArrangeHighlights act on.
        return _routingLines;
    }

    public SizeProfile GetLayoutStyle()
    {
        return _dimensions;
    }

    public void SetLayoutStyle(SizeProfile value)
    {
        // ShiftLinesAwayFromEachOther reads the new profile on the next arrange. Connectors
        // already created were given the previous profile in their constructors.
        _dimensions = value;
    }

    public ModuleDiagramDependencyMode GetDependencyMode()
    {
        return _diagramDependencyMode;
    }

    /// <summary>
    /// Takes effect on the next HighlightDependencies or ArrangeHighlights call; nothing is redrawn
    /// here.
    /// </summary>
    public void SetDependencyMode(ModuleDiagramDependencyMode value)
    {
        _diagramDependencyMode = value;
    }

    #endregion
}
