/*
 * Lists the project's data connectors as buttons inside a scrollable single-column grid. The
 * constructor only builds the container chain of DockPanel, scroll container and grid; nothing
 * appears until RefreshConnectors is called. Each refresh discards every row and rebuilds them: an
 * intro text, one button per connector sorted by name, an optional note row beneath each button,
 * and finally a Manage Data Connectors button. When the connector editor reports a change, the
 * list is rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System.Linq;

namespace Views
{
    internal sealed class ConnectorSelectionPage : UserControl
    {
        /// <summary>
        /// Holds one Auto-height row per text, button or note; RefreshConnectors rebuilds it
        /// wholesale.
        /// </summary>
        private Grid _rootGrid;
        /// <summary>
        /// Recreated on every refresh, each new instance getting its own Click subscription.
        /// </summary>
        private ActionButton _btnAdd;

        public ConnectorSelectionPage ()
            {
            // LastChildFill lets the scroll container take all of the remaining space.
            Content = new DockPanel {LastChildFill = true, Focusable = false};
    
            _rootGrid = new Grid {Margin = new Thickness (10, 10, 10, 0)};
            // A single star column stretches every row to the full width.
            _rootGrid.ColumnDefinitions.Add (new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)});
    
            // Disabling horizontal scrolling makes long text wrap instead of widening the grid.
            var scrollViewer = new ScrollContainer
                {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Focusable = false,
                Content = _rootGrid
                };
    
            ((DockPanel)Content).Children.Add (scrollViewer);
            }

        public void RefreshConnectors ()
            {
            // Children and row definitions are both cleared, so repeated calls never stack rows.
            // Each element is added right after its own row, so RowDefinitions.Count - 1 is always
            // that element's row.
            _rootGrid.Children.Clear ();
            _rootGrid.RowDefinitions.Clear ();

            // A null connector list and an empty one are treated the same way, showing the hint
            // text.
            if (!CollectionUtil.IsListNullOrEmpty (AppContext.GetProject ().DataConnectors))
                {
                _rootGrid.RowDefinitions.Add (new RowDefinition {Height = GridLength.Auto});
                WpfUtil.AddToGrid (new TextBlock
                    {
                    Margin = new Thickness (0, 5, 0, 10), 
                    Text = "These data connectors can be triggered by Execute actions.",
                    TextWrapping = TextWrapping.Wrap
                    }, _rootGrid, 0, _rootGrid.RowDefinitions.Count - 1, 1, 1);

                // OrderBy is stable, so connectors with equal names keep their project order. For
                // example, two connectors where only one has a note give five rows: intro, button,
                // note, button, manage.
                foreach (var connector in AppContext.GetProject ().DataConnectors.OrderBy (_ => _.Name))
                    {
                    _rootGrid.RowDefinitions.Add (new RowDefinition {Height = GridLength.Auto});
                    var btn = new ActionButton
                        {
                        Caption = connector.Name,
                        ToolTip = connector.Name,
                        Image = AppContext.LoadImage ("main_dataconnector-16.png"),
                        ImageWidth = 24,
                        ImageHeight = 24,
                        Margin = new Thickness (10, 3, 5, 0),
                        Padding = new Thickness (3),
                        Tag = connector,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Height = 35
                        };

                    btn.Click += (_, __) =>
                        {
                        // The connector is read back from the clicked button's Tag. The list is
                        // rebuilt only when EditConnector returns true, and that rebuild replaces
                        // the very button that was clicked.
                        if (WebEngineEditorDialogWindow.EditConnector ((DataConnectorBase) ((ActionButton) _).Tag, false, null))
                            {
                            RefreshConnectors ();
                            }
                        };

                    WpfUtil.AddToGrid (btn, _rootGrid, 0, _rootGrid.RowDefinitions.Count - 1, 1, 1);
                    // A note row is added only for a non-empty note; the 44 left margin indents it
                    // past the button's image.
                    if (!string.IsNullOrEmpty (connector.Note))
                        {
                        _rootGrid.RowDefinitions.Add (new RowDefinition {Height = GridLength.Auto});
                        WpfUtil.AddToGrid (new ParameterNoteControl ()
                            {
                            Note = connector.Note,
                            Margin = new Thickness (44, 3, 5, 0)
                            }, _rootGrid, 1, _rootGrid.RowDefinitions.Count - 1, 1, 1);
                        }
                    }
                }
            else
                {
                // With no connectors, only this hint and the manage button are shown.
                _rootGrid.RowDefinitions.Add (new RowDefinition {Height = GridLength.Auto});
                WpfUtil.AddToGrid (new TextBlock
                    {
                    Margin = new Thickness (0, 5, 0, 10),
                    Text = @"There are no data connectors defined, use the Manage Data Connectors dialog to define data connectors.",
                    TextWrapping = TextWrapping.Wrap
                    }, _rootGrid, 0, _rootGrid.RowDefinitions.Count - 1, 1, 1);
                }

            // The manage button always takes the last row, whether or not there are connectors.
            _rootGrid.RowDefinitions.Add (new RowDefinition {Height = GridLength.Auto});
            _btnAdd = new ActionButton
                {
                Caption = "Manage Data Connectors",
                Image = AppContext.LoadImage ("main_dataconnector-16.png"),
                ImageWidth = 24,
                ImageHeight = 24,
                Margin = new Thickness (0, 10, 5, 0),
                ImageSpacing = 3,
                Padding = new Thickness (10, 3, 10, 3),
                Template = (ControlTemplate) FindResource ("DcmToolbarButton"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 35,
                Width = 160
                };

            _btnAdd.Click += ManageDataConnectorsBtn_Click;

            WpfUtil.AddToGrid (_btnAdd, _rootGrid, 0, _rootGrid.RowDefinitions.Count - 1, 2, 1);
            }

        /// <summary>
        /// This handler does not call RefreshConnectors itself.
        /// </summary>
        private void ManageDataConnectorsBtn_Click (object sender, RoutedEventArgs e) => AppContext.GetMainWindow ().ManageDataConnectors ();
        }
}
