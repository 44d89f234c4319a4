/*
 * Builds a two-column list of the current table's analysis objects and an add menu below them.
 * Each object gets one row: a selectable icon-and-text item and a remove button. SetWorkspaceTable
 * must be called before RebuildItems or any handler runs, because every accessor reads through
 * that reference. RebuildItems recreates all rows from Table.AnalysisView, and each control
 * carries its AnalysisObject so the handlers can tell which object was clicked. Every action
 * handler first takes the work area out of diagram mode, then hands the change to the workspace
 * table.
 */
namespace App.Dialogs
{
    #region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;

#endregion

    #region AnalysisObjectBar

    internal sealed class AnalysisObjectBar : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Column 0 holds the object items and the add button. Column 1 holds the remove buttons.
        /// </summary>
        private readonly Grid _grid;
        /// <summary>
        /// Recreated on every rebuild and kept so OnMenuOpened can enable or disable it each time
        /// the add menu opens.
        /// </summary>
        private MenuItem _pasteMenuItem;
        /// <summary>
        /// Null until SetWorkspaceTable is called. GetWorkArea, Table and every handler dereference
        /// it without a check.
        /// </summary>
        private WorkspaceTableControl _workspaceTable;

        #endregion

        #region Constructors

        public AnalysisObjectBar()
        {
            _grid = new Grid();
            // The star column takes the width left after the auto-sized button column, so long
            // names get trimmed instead of pushing the remove button out of view.
            WpfUtil.AddGridColumns(_grid, new GridLength[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });
            Content = _grid;
        }

        #endregion

        #region Public Methods and Operators

        public WorkspaceTableControl GetWorkspaceTable()
        {
            return _workspaceTable;
        }

        public void SetWorkspaceTable(WorkspaceTableControl value)
        {
            _workspaceTable = value;
        }

        public WorkAreaControl GetWorkArea()
        {
            return GetWorkspaceTable().WorkArea;
        }

        public Table Table
        {
            get { return GetWorkspaceTable().Table; }
        }

        /// <summary>
        /// Clears both children and row definitions first, so repeated calls do not pile up rows.
        /// With three objects the grid ends with four rows: three object rows, then the add-button
        /// row. With an empty view it ends with two rows: a label spanning both columns, then the
        /// add-button row.
        /// </summary>
        public void RebuildItems()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();

            if (!Table.AnalysisView.IsEmpty)
            {
                foreach (AnalysisObject analysisObject in Table.AnalysisView.AnalysisObjects)
                {
                    WpfUtil.AddGridRow(_grid, default(GridLength?), default(double?));

                    // The object is passed to the factory so OnSelectObject can read it back from
                    // the control's Tag.
                    ImageTextControl item = ControlFactory.CreateImageText(
                            analysisObject.Name,
                            GetObjectIcon(analysisObject),
                            default(double?),
                            default(double?),
                            24d,
                            24d,
                            new Thickness(10d, 5d, 5d, 5d),
                            new Thickness(5d),
                            HorizontalAlignment.Stretch,
                            VerticalAlignment.Center,
                            null,
                            Orientation.Horizontal,
                            analysisObject,
                            new RoutedEventHandler(OnSelectObject));
                    // Keeps each item to one line and trims overflowing names rather than growing
                    // the row.
                    item.SetTextWrapped(false);
                    item.SetTextTrimmed(true);
                    WpfUtil.AddToGrid(item, _grid, 0, -1, 1, 1);

                    // The button's text joins a fixed string-table prefix with the object's
                    // lower-cased type name. The object goes along as the tag that OnRemoveObject
                    // casts back.
                    ImageButton removeButton = ControlFactory.CreateImageButton(
                            ResourceKeys.GetImage(StringTable.mom(1113209075)),
                            string.Concat(StringTable.mom(1113164220), analysisObject.TypeName.ToLower()),
                            default(double?),
                            default(double?),
                            16d,
                            16d,
                            default(Thickness?),
                            default(Thickness?),
                            default(double?),
                            true,
                            HorizontalAlignment.Center,
                            VerticalAlignment.Center,
                            null,
                            analysisObject,
                            new RoutedEventHandler(OnRemoveObject));
                    WpfUtil.AddToGrid(removeButton, _grid, 1, -1, 1, 1);
                }
            }
            else
            {
                // Empty case: one label spanning both columns takes the place of the object rows.
                WpfUtil.AddGridRow(_grid, default(GridLength?), default(double?));
                WpfUtil.AddToGrid(
                        ControlFactory.CreateLabel(StringTable.mom(1113184616), new Thickness(10d), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, default(double?)),
                        _grid,
                        0,
                        -1,
                        2,
                        1);
            }

            // This row is added in both branches, so the add menu is available even when no
            // analysis objects exist.
            WpfUtil.AddGridRow(_grid, default(GridLength?), default(double?));

            MenuDropDownButton addButton = new MenuDropDownButton
            {
                Text = StringTable.mom(1113224311),
                Image = ResourceKeys.GetImage(StringTable.mom(1113224311)),
                Margin = new Thickness(5d),
                Height = 25d,
                ArrowSpacing = 5,
                ImageSpacing = 3,
                HorizontalAlignment = HorizontalAlignment.Center,
                Template = (ControlTemplate)FindResource(StringTable.mom(1113198510))
            };
            // Paste availability is checked when the menu opens, not at rebuild time, so the item
            // reflects CanPasteAnalysisObject at that moment.
            addButton.Menu.Opened += new RoutedEventHandler(OnMenuOpened);
            addButton.Menu.Items.Add(ControlFactory.CreateMenuItem(StringTable.mom(1113079498), new RoutedEventHandler(OnAddChart), null, null));
            addButton.Menu.Items.Add(ControlFactory.CreateMenuItem(StringTable.mom(1113079704), new RoutedEventHandler(OnAddCrossTable), null, null));
            addButton.Menu.Items.Add(new Separator());
            _pasteMenuItem = ControlFactory.CreateMenuItem(StringTable.mom(1113183989), new RoutedEventHandler(OnPaste), null, null);
            addButton.Menu.Items.Add(_pasteMenuItem);
            WpfUtil.AddToGrid(addButton, _grid, 0, -1, 2, 1);
        }

        /// <summary>
        /// Picks an icon by runtime type. Charts and cross tables each get their own image, and any
        /// other AnalysisObject subtype gets null.
        /// </summary>
        public static ImageSource GetObjectIcon(AnalysisObject analysisObject)
        {
            if (analysisObject is AnalysisChart)
            {
                return ResourceKeys.GetImage(StringTable.mom(1113213446));
            }

            if (analysisObject is AnalysisCrossTable)
            {
                return ResourceKeys.GetImage(StringTable.mom(1113213831));
            }

            return null;
        }

        #endregion

        #region Event Handlers

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            WpfUtil.EnableControls(GetWorkspaceTable().CanPasteAnalysisObject, new UIElement[] { _pasteMenuItem });
        }

        private void OnAddChart(object sender, RoutedEventArgs e)
        {
            if (GetWorkArea().DiagramMode)
            {
                GetWorkArea().AppControl.SwitchFromDiagramMode();
            }

            GetWorkspaceTable().AddChart(null);
        }

        private void OnAddCrossTable(object sender, RoutedEventArgs e)
        {
            if (GetWorkArea().DiagramMode)
            {
                GetWorkArea().AppControl.SwitchFromDiagramMode();
            }

            GetWorkspaceTable().AddCrossTable(null);
        }

        /// <summary>
        /// CanPasteAnalysisObject is checked again here because the menu item's state was set when
        /// the menu opened. When it is false, nothing happens, and diagram mode is left as it is.
        /// </summary>
        private void OnPaste(object sender, RoutedEventArgs e)
        {
            if (GetWorkspaceTable().CanPasteAnalysisObject)
            {
                if (GetWorkArea().DiagramMode)
                {
                    GetWorkArea().AppControl.SwitchFromDiagramMode();
                }

                GetWorkspaceTable().PasteAnalysisObject();
            }
        }

        private void OnRemoveObject(object sender, RoutedEventArgs e)
        {
            if (GetWorkArea().DiagramMode)
            {
                GetWorkArea().AppControl.SwitchFromDiagramMode();
            }

            // The sender is the remove button built in RebuildItems, whose Tag holds the object
            // for that row.
            AnalysisObject analysisObject = (AnalysisObject)((ImageButton)sender).Tag;
            GetWorkspaceTable().RemoveAnalysisObject(analysisObject);
        }

        private void OnSelectObject(object sender, RoutedEventArgs e)
        {
            if (GetWorkArea().DiagramMode)
            {
                GetWorkArea().AppControl.SwitchFromDiagramMode();
            }

            // Makes the clicked object the workspace table's current view.
            AnalysisObject analysisObject = (AnalysisObject)((ImageTextControl)sender).Tag;
            GetWorkspaceTable().SetView(analysisObject);
        }

        #endregion
    }
    #endregion
}
