/*
 * Lists the analysis objects of a view that a subclass supplies, as rows in a three-column grid
 * inside a scroller. Each row holds a name label that opens the object, an optional properties
 * button and a delete-icon button, and any note gets an extra full-width row below. Under the rows
 * sits a + menu for a new graph, a new cross tabulation or deleting the whole analysis. Subclasses
 * provide the view, the selection state and what each request does, and every click handler first
 * checks that the view is not null. The grid only changes when RefreshRows runs, which rebuilds it
 * from scratch each time.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Analysis;
using Morph.Wpf.Common.Utils;
using Morph.Controls;
using System.Windows.Media;
using Views;

/// <summary>
/// Base for list panels: the abstract members are the only link to the analysis data, and the only
/// state kept here is the grid and the current delete menu item.
/// </summary>
internal abstract class AnalysisObjectListControl : UserControl
{
    /*************************************************************************************************
                                         ABSTRACT METHODS
    **************************************************************************************************/
    protected abstract AnalysisView GetAnalysisView();
    protected abstract void OnObjectOpenRequested( AnalysisObject analysisObject );
    protected abstract void OnObjectDeleteRequested( AnalysisObject analysisObject );
    protected abstract void OnObjectEditRequested( AnalysisObject analysisObject );
    protected abstract void OnAddChartRequested();
    protected abstract void OnAddCrossTableRequested();
    protected abstract bool IsObjectSelected();
    protected abstract void OnDeleteRequested();
    /// <summary>
    /// The one layout container; its three column definitions are set once in the constructor and
    /// survive ClearRows, while rows and children are rebuilt on every refresh.
    /// </summary>
    private readonly Grid _grid;
    /// <summary>
    /// Points at the Delete Analysis item of the most recently built + menu; it stays null until
    /// RefreshRows first reaches the menu step.
    /// </summary>
    private MenuItem menuDelete;
    public AnalysisObjectListControl()
    {
        _grid = new Grid();
        // Column 0 takes all remaining width for the name label; columns 1 and 2 size to their
        // buttons, so an empty button column collapses to zero width.
        _grid.AddGridColumns( new GridLength( 1.0, GridUnitType.Star ), GridLength.Auto, GridLength.Auto );

        // The grid is the scroller's only content and stays empty until RefreshRows first runs.
        this.Content = ControlFactory.CreateContentScroller( _grid, true, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null );
    }
    /* *************************************************************************************
                                       EVENT HANDLERS
     * *************************************************************************************/
    private void OnOpenObjectClicked(object sender, RoutedEventArgs e)
    {
        // With no view there is nothing to act on, so the click is ignored.
        if (this.GetAnalysisView() != null)
        {
            // The label is built in RefreshRows with its AnalysisObject passed alongside this
            // handler, and Tag carries that object; a sender of any other type would throw
            // InvalidCastException here.
            AnalysisObject analysisObject = (AnalysisObject)((IconLabel)sender).Tag;
            OnObjectOpenRequested( analysisObject );
        }
    }
    private void OnDeleteObjectClicked( object sender, RoutedEventArgs e )
    {
        if (GetAnalysisView() != null)
        {
            // Same Tag pattern as the open handler, but the sender must be an ImageButton from a
            // row.
            AnalysisObject analysisObject = (AnalysisObject)((ImageButton)sender).Tag;
            OnObjectDeleteRequested( analysisObject );
        }
    }
    private void OnEditObjectClicked(object sender, RoutedEventArgs e)
    {
        if (this.GetAnalysisView() != null)
        {
            // Reads the row's object from the button's Tag, as the other row handlers do.
            AnalysisObject analysisObject = (AnalysisObject)((ImageButton)sender).Tag;
            OnObjectEditRequested( analysisObject );
        }
    }
    private void OnNewGraphClicked(object sender, RoutedEventArgs e)
    {
        if (this.GetAnalysisView() != null)
        {
            OnAddChartRequested();
        }
    }
    private void OnNewCrossTableClicked(object sender, RoutedEventArgs e)
    {
        if (this.GetAnalysisView() != null)
        {
            OnAddCrossTableRequested();
        }
    }
    private void OnDeleteAnalysisClicked( object sender, RoutedEventArgs e )
    {
        // Deleting needs both a view and a selection; the menu item is also disabled on opening
        // when nothing is selected, and this check still applies if the selection changes after
        // the menu opened.
        if (this.GetAnalysisView() != null && IsObjectSelected())
        {
            OnDeleteRequested();
        }
    }
    private void controlsMenu_Opened( object sender, RoutedEventArgs e )
    {
        // Runs every time the + menu opens, so the Delete Analysis item reflects the selection at
        // that moment rather than when the menu was built.
        WpfUtil.EnableControls( IsObjectSelected(), menuDelete );
    }
    /// <summary>
    /// Returning false leaves column 1 empty in every row, and since that column is Auto width it
    /// then takes no space.
    /// </summary>
    protected virtual bool CanEditObject()
    {
        return true;
    }

    /// <summary>RefreshRows under the name the table overview calls.</summary>
    public void RefreshList() => RefreshRows();

    //*******************************************************************************
    //                             DISPLAY PREVIEW
    //*******************************************************************************
    /**
     * Display preview of analysis.
     */
    public void RefreshRows()
    {
        /*****************************************************************
                               LOAD ANALYSIS ITEMS
         *****************************************************************/
        ClearRows();
        // ClearRows has already run, so a null view leaves the control fully empty, without even
        // the + menu.
        if (this.GetAnalysisView() == null)
            return;
        // Either one row per object, plus note rows, or a single placeholder row follows; both
        // paths end with the + menu row added below.
        if (GetAnalysisView().HasAnalysisObjects)
        {
            #region BUILD FOR EACH ANALYSIS OBJECT IN ANALYSIS
            foreach (AnalysisObject analysisObject in GetAnalysisView().AnalysisObjects)
            {
                // Each object gets a fresh row, and the label and buttons below fill its columns
                // 0, 1 and 2.
                _grid.AddGridRow();
                IconLabel _label = ControlFactory.CreateImageTextButton( analysisObject.Name,
                                                                         GetObjectIcon( analysisObject ),
                                                                         null,
                                                                         null,
                                                                         24.0,
                                                                         24.0,
                                                                         new Thickness( 0, 2.0, 0, 2.0 ),
                                                                         new Thickness( 5.0 ),
                                                                         HorizontalAlignment.Stretch,
                                                                         VerticalAlignment.Center,
                                                                         null,
                                                                         Orientation.Horizontal,
                                                                         analysisObject,
                                                                         OnOpenObjectClicked );
                // No wrapping plus trimming keeps a long name on one line, cut to fit column 0, so
                // the button columns keep their place.
                _label.SetTextWrapped( false );
                _label.SetTextTrimmed( true );
                _label.AddToGrid( _grid, 0, -1 );
                // The properties button exists only if the subclass allows editing; otherwise
                // column 1 stays empty for this row.
                if (CanEditObject())
                {
                    ControlFactory.CreateImageButton( ResourceLoader.GetImage( "properties24" ),
                                                      "Properties for " + analysisObject.TypeName.ToLower(),
                                                      null,
                                                      null,
                                                      16.0,
                                                      16.0,
                                                      null,
                                                      null,
                                                      null,
                                                      true,
                                                      HorizontalAlignment.Center,
                                                      VerticalAlignment.Center,
                                                      null,
                                                      analysisObject,
                                                      OnDeleteObjectClicked )
                         .AddToGrid( _grid, 1, -1 );
                }
                // The delete-icon button is added for every object whatever CanEditObject returns;
                // its right margin of 5 keeps it off the edge.
                ControlFactory.CreateImageButton( ResourceLoader.GetImage( "delete16" ),
                                                  "Delete " + analysisObject.TypeName.ToLower(),
                                                  null,
                                                  null,
                                                  16.0,
                                                  16.0,
                                                  new Thickness( 0, 0, 5.0, 0 ),
                                                  null,
                                                  null,
                                                  true,
                                                  HorizontalAlignment.Center,
                                                  VerticalAlignment.Center,
                                                  null,
                                                  analysisObject,
                                                  OnEditObjectClicked )
                                     .AddToGrid( _grid, 2, -1 );
                // A non-empty note adds a second row for the same object, indented by 48 and
                // spanning all three columns; for example, two objects where one has a note give
                // three rows before the + row.
                if (!string.IsNullOrEmpty( analysisObject.Note ))
                {
                    var _noteControl = new NoteLinkView { Note = analysisObject.Note, Margin = new Thickness( 48, 3, 0, 3 ) };
                    _grid.AddGridRow();
                    _noteControl.AddToGrid( _grid, 0, -1, 3 );
                }
            }
            #endregion
        }
        else
        {
            // With no objects, a single hint row spanning all three columns stands in for the
            // list.
            _grid.AddGridRow();
            #region NO ANALYSIS OBJECTS IN ANALYSIS
            ControlFactory.CreateTextBlock("Click + to add an analysis object.", new Thickness(10.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null)
                          .AddToGrid(_grid, 0, -1, 3);
            #endregion
        }

        /*****************************************************************
                                     Action + button
         ******************************************************************/
        _grid.AddGridRow();
        // A new menu host is built on each refresh, and ClearRows drops the previous one.
        // FindResource throws if ContextMenuCaptionTemplate cannot be resolved from this control's
        // resource scope.
        var _newAnalysisObjectMenu = new FacetMenuHost
        {
            Text = "add24",
            Image = ResourceLoader.GetImage("add24"),
            Margin = new Thickness( 5.0 ),
            Padding = new Thickness( 5.0, 0.0, 5.0, 0.0 ),
            Height = 25.0,
            TextMargin = 5,
            ImageMargin = 3,
            HorizontalAlignment = HorizontalAlignment.Center,
            Template = (ControlTemplate)FindResource("ContextMenuCaptionTemplate")
        };
        // Hooking Opened lets controlsMenu_Opened set the enabled state of menuDelete each time
        // the user opens the menu.
        _newAnalysisObjectMenu.Menu.Opened += this.controlsMenu_Opened;
        #region ADD ANALYSIS OBJECT MENU
        _newAnalysisObjectMenu.Menu.Items.Add(ControlFactory.CreateMenuItem("New Graph",
                                                                    OnNewGraphClicked,
                                                                    null,
                                                                    null,
                                                                    null));
        _newAnalysisObjectMenu.Menu.Items.Add(ControlFactory.CreateMenuItem("New Cross Tabulation",
                                                                    OnNewCrossTableClicked,
                                                                    null,
                                                                    null,
                                                                    null));
        _newAnalysisObjectMenu.Menu.Items.Add(new Separator());
        // The reference lets controlsMenu_Opened enable or disable this exact item, and it is
        // overwritten on every refresh.
        menuDelete = ControlFactory.CreateMenuItem("Delete Analysis",
                                                   OnDeleteAnalysisClicked,
                                                   null,
                                                   null,
                                                   null);
        _newAnalysisObjectMenu.Menu.Items.Add(menuDelete);
        #endregion
        // The menu goes into the last row, spanning all three columns and centred.
        _newAnalysisObjectMenu.AddToGrid( _grid, 0, -1, 3 );
    }
    public void ClearRows()
    {
        // Only rows and children are removed; column definitions remain, so the three-column
        // layout needs no rebuilding.
        _grid.Children.Clear();
        _grid.RowDefinitions.Clear();
    }

    /**
     * An AnalysisObject must be either an AnalysisChart or AnalysisCrossTable.
     */
    public static ImageSource GetObjectIcon( AnalysisObject analysisObject )
    {
        // Charts and cross tables get their own icons; any other AnalysisObject subtype yields
        // null, so its label gets no image.
        if (analysisObject is AnalysisChart)
            return ResourceLoader.GetImage( "graph16" );
        if (analysisObject is AnalysisCrossTable)
            return ResourceLoader.GetImage( "cross" );
        return null;
    }
}
