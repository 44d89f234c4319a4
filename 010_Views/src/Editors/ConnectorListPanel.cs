/*
 * Shows the data connectors as a scrollable list of buttons, with an add button at the end. The
 * constructor only builds the dock panel, scroller and one-column grid; rows appear only after
 * RebuildConnectorList runs. RebuildConnectorList reads AppActions.iij().DataConnectors, clears
 * the grid and refills it from scratch. A connector button's Tag holds its connector, so the click
 * handler can open the editor. The list is rebuilt only when that editor reports a change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors {
    internal sealed class ConnectorListPanel : UserControl {
        // each data connector has a button
        private Grid connectorsGrid;

        // add button
        private SpaceSelectButton addButton;

        public ConnectorListPanel() {
            DockPanel l_dockPanel = new DockPanel {LastChildFill = true, Focusable = false};
            this.Content = l_dockPanel;

            connectorsGrid = new Grid {
                // add some space over the buttons
                Margin = new Thickness(10, 10, 10, 0)
            };

            // One star-sized column, so buttons set to stretch fill the panel width.
            connectorsGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

            ScrollHost l_scroller = new ScrollHost {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Focusable = false,
                Content = connectorsGrid
            };

            l_dockPanel.Children.Add(l_scroller);
        }

        #region Implementation
        /// <summary>
        /// Each row is appended before its element is placed at RowDefinitions.Count - 1, so every
        /// element lands in the row just added. For example, connector "B" with a note and
        /// connector "A" without one give: row 0 the text, row 1 the A button, row 2 the B button,
        /// row 3 B's note, row 4 the add button.
        /// </summary>
        public void RebuildConnectorList() {
            connectorsGrid.Children.Clear();
            connectorsGrid.RowDefinitions.Clear();

            // With no connectors, or a null list, the else branch shows a different text in place
            // of the buttons.
            if (!CollectionUtil.IsListNullOrEmpty(AppActions.iij().DataConnectors)) {
                // text
                connectorsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                WpfUtil.AddToGrid(new TextBlock {
                    Margin = new Thickness(0, 5, 0, 10),
                    Text = ResourceStrings.ade(-272398504),
                    TextWrapping = TextWrapping.Wrap
                }, connectorsGrid, 0, connectorsGrid.RowDefinitions.Count - 1);

                // connectors
                foreach (DataConnectorBase l_source in AppActions.iij().DataConnectors.OrderBy(e => e.Name)) {
                    // create row
                    connectorsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    // The Tag keeps the connector so ConnectorButton_Click can get it back from
                    // the sender.
                    SpaceSelectButton l_sourceButton = new SpaceSelectButton {
                        I1iIil1Il1II = l_source.Name,
                        ToolTip = l_source.Name,
                        Image = AppActions.ijk(ResourceStrings.ade(-272398572)),
                        l1lilliIililI = 24,
                        ii1i1i1IIlll = 24,
                        Margin = new Thickness(10, 3, 5, 0),
                        Padding = new Thickness(3),
                        Tag = l_source,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Height = 35
                    };

                    l_sourceButton.Click += this.ConnectorButton_Click;

                    WpfUtil.AddToGrid(l_sourceButton, connectorsGrid, 0, connectorsGrid.RowDefinitions.Count - 1);

                    // note
                    if (string.IsNullOrEmpty(l_source.Note)) {
                        // Connectors with no note get no extra row.
                        continue;
                    }

                    connectorsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    WpfUtil.AddToGrid(new NoteTextBlock {
                        Note = l_source.Note,
                        Margin = new Thickness(44, 3, 5, 0),
                    }, connectorsGrid, 1, connectorsGrid.RowDefinitions.Count - 1);
                }
            } else {
                // text

                connectorsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                WpfUtil.AddToGrid(new TextBlock {
                    Margin = new Thickness(0, 5, 0, 10),
                    Text = ResourceStrings.ade(-272398541),
                    TextWrapping = TextWrapping.Wrap
                }, connectorsGrid, 0, connectorsGrid.RowDefinitions.Count - 1);
            }

            // add button

            connectorsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

            // Added after either branch, so it is always the last row.
            addButton = new SpaceSelectButton {
                I1iIil1Il1II = ResourceStrings.ade(-272392199),
                Image = AppActions.ijk(ResourceStrings.ade(-272398399)),
                // image size
                l1lilliIililI = 24,
                ii1i1i1IIlll = 24,
                // space between buttons and other items
                Margin = new Thickness(0, 10, 5, 0),
                // space between text, image and button border
                l1IllliilI1li = 3,
                // button border padding
                Padding = new Thickness(10, 3, 10, 3),
                // special button template and style
                Template = (ControlTemplate) this.FindResource(ResourceStrings.ade(-272419773)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 35,
                Width = 160
            };

            addButton.Click += this.AddButton_Click;

            // Placed in column 0 of the new row and spanning two columns.
            WpfUtil.AddToGrid(addButton, connectorsGrid, 0, connectorsGrid.RowDefinitions.Count - 1, 2, 1);
        }
        #endregion

        #region Events
        private void ConnectorButton_Click(object sender, RoutedEventArgs e) {
            // Rebuilds only when EditConnector returns true; otherwise the current buttons stay as
            // they are.
            if (DataConnectorEditor.EditConnector((DataConnectorBase) ((SpaceSelectButton) sender).Tag, false)) {
                this.RebuildConnectorList();
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e) {
            AppActions.iif().fka();
        }
        #endregion
    }
}
