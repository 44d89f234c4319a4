/*
 * Shows the default application services' data connectors as a scrollable list of buttons,
 * followed by a button for adding a connector. The constructor builds the fixed frame once: a dock
 * panel holding an auto-scrolling viewer whose content is a grid. RebuildConnectorList clears that
 * grid and refills it row by row. It must be called before any entries appear, and again whenever
 * the connectors change. Editing a connector through its button triggers the rebuild itself.
 */
namespace Views
{
    #region Using Directives

    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;

    #endregion

    /// <summary>
    /// Lists the data connectors and offers a button for adding one.
    /// </summary>
    internal sealed class ConnectorListPanel : UserControl
    {
        #region Fields

        /// <summary>
        /// A grid that lists all data connectors.
        /// </summary>
        private Grid dataConnectorGrid;

        /// <summary>
        /// Button for adding a data connector.
        /// </summary>
        private IconTextItem addDataConnectorButton;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorListPanel"/> class.
        /// </summary>
        public ConnectorListPanel()
        {
            // With LastChildFill, the scroll viewer, the panel's only child, takes all of the
            // panel's space.
            DockPanel dockpanel =
                new DockPanel
                    { LastChildFill = true, Focusable = false };
            this.Content = dockpanel;

            // The grid starts with no rows; RebuildConnectorList adds them. Its single star column
            // makes entries stretch to the available width.
            this.dataConnectorGrid =
                new Grid { Margin = new Thickness(10, 10, 10, 0) };
            this.dataConnectorGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Horizontal scrolling is disabled, so content such as wrapped text is held to the
            // panel width. The vertical bar appears only when the rows overflow.
            AutoScrollViewer scrollviewer =
                new AutoScrollViewer
                    {
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, 
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto, 
                        CanContentScroll = true, 
                        Focusable = false, 
                        Content = this.dataConnectorGrid
                    };

            dockpanel.Children.Add(scrollviewer);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Rebuilds the list of data connectors.
        /// </summary>
        public void RebuildConnectorList()
        {
            // Clearing both the children and the row definitions lets the method run any number of
            // times without keeping old rows. Each element below goes into the row just added, at
            // index RowDefinitions.Count - 1.
            this.dataConnectorGrid.Children.Clear();
            this.dataConnectorGrid.RowDefinitions.Clear();

            // A non-empty list gets a header text and one entry per connector. A null or empty
            // list gets a single message row instead. Both cases end with the add button.
            if (!CollectionUtil.IsListNullOrEmpty(AppServices.GetDefault().DataConnectors))
            {
                this.dataConnectorGrid.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });
                WpfUtil.AddToGrid(
                    new TextBlock
                        {
                            Margin = new Thickness(0, 5, 0, 10), 
                            Text = ResourceStrings.Lookup(1419678124), 
                            TextWrapping = TextWrapping.Wrap
                        }, 
                    this.dataConnectorGrid, 
                    0, 
                    this.dataConnectorGrid.RowDefinitions.Count - 1);

                // Sorting by Name keeps the order the same across rebuilds. For example,
                // connectors "B" and "A" (with a note) give these rows: 0 header, 1 A, 2 A's note,
                // 3 B, 4 add button.
                foreach (DataConnectorBase dataConnector in
                    AppServices.GetDefault().DataConnectors.OrderBy(n => n.Name))
                {
                    this.dataConnectorGrid.RowDefinitions.Add(
                        new RowDefinition { Height = GridLength.Auto });
                    // Tag carries the connector, so the click handler reads it from the sender
                    // instead of capturing the loop variable.
                    IconTextItem listedButton =
                        new IconTextItem
                            {
                                LabelText = dataConnector.Name, 
                                ToolTip = dataConnector.Name, 
                                Image = AppServices.GetImage(ResourceStrings.Lookup(1419678304)), 
                                IconWidth = 24, 
                                IconHeight = 24, 
                                Margin = new Thickness(10, 3, 5, 0), 
                                Padding = new Thickness(3), 
                                Tag = dataConnector, 
                                HorizontalAlignment = HorizontalAlignment.Stretch, 
                                Height = 35
                            };
                    // The list is rebuilt only when TryEditConnector returns true. The out value
                    // is not used here.
                    listedButton.Click += (sender, e) =>
                        {
                            bool wereChangesMadeAndSaved;
                            if (ConnectorDialogs.TryEditConnector((DataConnectorBase)((IconTextItem)sender).Tag, false, out wereChangesMadeAndSaved, null))
                            {
                                RebuildConnectorList();
                            }
                        };
                    WpfUtil.AddToGrid(
                        listedButton, this.dataConnectorGrid, 0, this.dataConnectorGrid.RowDefinitions.Count - 1);

                    // A connector with a note gets an extra row directly below its button, placed
                    // in column 1 and indented by 44 on the left. Connectors without a note take a
                    // single row.
                    if (!string.IsNullOrEmpty(dataConnector.Note))
                    {
                        this.dataConnectorGrid.RowDefinitions.Add(
                            new RowDefinition { Height = GridLength.Auto });
                        WpfUtil.AddToGrid(
                            new NoteTextBlock
                                {
                                    Note = dataConnector.Note, Margin = new Thickness(44, 3, 5, 0)
                                }, 
                            this.dataConnectorGrid, 
                            1, 
                            this.dataConnectorGrid.RowDefinitions.Count - 1);
                    }
                }
            }
            else
            {
                this.dataConnectorGrid.RowDefinitions.Add(
                    new RowDefinition { Height = GridLength.Auto });
                WpfUtil.AddToGrid(
                    new TextBlock
                        {
                            Margin = new Thickness(0, 5, 0, 10), 
                            Text = ResourceStrings.Lookup(1419678217), 
                            TextWrapping = TextWrapping.Wrap
                        }, 
                    this.dataConnectorGrid, 
                    0, 
                    this.dataConnectorGrid.RowDefinitions.Count - 1);
            }

            // The add button always takes the last row and is created anew on every rebuild, so
            // the field refers only to the latest instance.
            this.dataConnectorGrid.RowDefinitions.Add(
                new RowDefinition { Height = GridLength.Auto });
            this.addDataConnectorButton =
                new IconTextItem
                    {
                        LabelText = ResourceStrings.Lookup(1419683511), 
                        Image = AppServices.GetImage(ResourceStrings.Lookup(1419678267)), 
                        IconWidth = 24, 
                        IconHeight = 24, 
                        Margin = new Thickness(0, 10, 5, 0), 
                        LabelSpacing = 3, 
                        Padding = new Thickness(10, 3, 10, 3), 
                        Template =
                            (ControlTemplate)this.FindResource(
                                ResourceStrings.Lookup(1419669679)), 
                        HorizontalAlignment = HorizontalAlignment.Center, 
                        Height = 35, 
                        Width = 160
                    };
            // The handler only asks the connector service to create a connector; it does not
            // rebuild this list itself.
            this.addDataConnectorButton.Click += (sender, e) =>
                {
                    AppServices.GetConnectorService().CreateNewConnector();
                };
            // The trailing 2 is passed to AddToGrid after the column and row, and the button is
            // centred horizontally in its cell.
            WpfUtil.AddToGrid(this.addDataConnectorButton, this.dataConnectorGrid, 0, this.dataConnectorGrid.RowDefinitions.Count - 1, 2);
        }

        #endregion
    }
}
