using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class PagedGalleryView : UserControl
    {
        private List<GalleryItem> items;

        private int pageIndex;

        private int pageCount;

        private int columnCount;

        private int rowCount;

        /// <summary>
        /// Sets up all the UI elements defined in the corresponding .xaml file. Also hooks up some
        /// events/event handlers.
        /// </summary>
        public PagedGalleryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the items to display.
        /// </summary>
        public void LoadItems()
        {
            // This does not redraw anything; Relayout must be called afterwards to show the new
            // items.
            items = ItemLoader.GetItems();
            columnCount = 0;
            rowCount = 0;
        }

        /// <summary>
        /// Resizes the area in which items are drawn so that it occupies the space below the
        /// title, then lays out the grid again.
        /// </summary>
        private void OnSizeChanged(object sender,
            SizeChangedEventArgs e)
        {
            double gridHeight = e.NewSize.Height - WpfUtil.ActualHeightWithMargins(titleBlock);

            // When the window is shorter than the title, the grid keeps its old height, because a
            // negative Height cannot be assigned.
            if (gridHeight >= 0)
            {
                itemGrid.Height = gridHeight;
            }

            // Relayout runs even when the height is unchanged, because a width change alone can
            // alter the column count.
            Relayout();
        }

        private void OnExecuteClick(object sender,
            RoutedEventArgs ev)
        {
            ItemLoader.Execute();
        }

        /// <summary>
        /// Handler for clicking the previous button in the navigation bar.
        /// Decrements the page index, redraws the grid, and enables/disables the nav buttons
        /// accordingly.
        /// </summary>
        private void OnPreviousClick(object sender,
            RoutedEventArgs e)
        {
            // The page index stays in range only because the previous button is disabled on page
            // 0.
            --pageIndex;
            DrawPage();
            UpdateNavigation();
        }

        /// <summary>
        /// Handler for clicking the next button in the navigation bar.
        /// Increments the page index, redraws the grid, and enables/disables the nav buttons
        /// accordingly.
        /// </summary>
        private void OnNextClick(object sender,
            RoutedEventArgs e)
        {
            // The next button is disabled on the last page, which keeps the index below pageCount.
            ++pageIndex;
            DrawPage();
            UpdateNavigation();
        }

        /// <summary>
        /// Updates the buttons used to navigate which items are displayed based on
        /// our internal state.
        /// </summary>
        private void UpdateNavigation()
        {
            // The navigation buttons are hidden when there is nothing to page through, regardless
            // of pageIndex.
            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(items),
                previousButton,
                nextButton);

            previousButton.IsEnabled = pageIndex > 0;

            nextButton.IsEnabled = pageIndex < pageCount - 1;
        }

        /// <summary>
        /// Given the size of the area we draw items in (called itemGrid) and the 
        /// width and height of each item, we calculate how many columns, rows, and
        /// pages of items to display. At least one column and one row are always used.
        /// </summary>
        public void Relayout()
        {
            if (!CollectionUtil.IsListNullOrEmpty(items))
            {
                // Each card is allotted 580 units of width and 180 of height. Rows use
                // itemGrid.Height, which OnSizeChanged sets, so this method must run after that
                // assignment.
                int columns = (int)(Math.Floor(itemGrid.ActualWidth / 580d));
                int rows = (int)(Math.Floor(itemGrid.Height / 180d));

                // With at least one column and one row, itemsPerPage is never zero, so the page
                // count division cannot fail.
                if (columns <= 0)
                {
                    columns = 1;
                }

                if (rows <= 0)
                {
                    rows = 1;
                }

                // The page is reset and redrawn only when the grid shape changes. A resize that
                // keeps the same shape keeps the current page and cards.
                if (columnCount != columns || rowCount != rows)
                {
                    columnCount = columns;
                    rowCount = rows;

                    int itemsPerPage = columnCount * rowCount;

                    pageIndex = 0;
                    // Decimal division keeps the remainder, so the last page can be partly filled.
                    // For example, 7 items at 6 per page gives 2 pages.
                    pageCount = (int)(Math.Ceiling(((decimal)(items.Count)) / itemsPerPage));

                    itemGrid.ColumnDefinitions.Clear();
                    itemGrid.RowDefinitions.Clear();

                    for (int column = 0; column <= columnCount - 1; column++)
                    {
                        itemGrid.ColumnDefinitions.Add(new ColumnDefinition { 
                            Width = new GridLength(
                                1d, 
                                GridUnitType.Auto) });
                    }

                    for (int row = 0; row <= rowCount - 1; row++)
                    {
                        itemGrid.RowDefinitions.Add(new RowDefinition { 
                            Height = new GridLength( 
                                1d, 
                                GridUnitType.Auto) });
                    }

                    DrawPage();
                }
            }
            else
            {
                ShowEmptyMessage();
            }

            UpdateNavigation();
        }

        /// <summary>
        /// Shows a "No History" message instead of trying to show items.
        /// </summary>
        private void ShowEmptyMessage()
        {
            // Removing the row and column definitions lets the label at cell 0,0 span the whole
            // area and be centered in it.
            itemGrid.ColumnDefinitions.Clear();
            itemGrid.RowDefinitions.Clear();
            itemGrid.Children.Clear();

            WpfUtil.AddToGrid(
                ControlFactory.CreateLabel(
                "No History",
                new Thickness(20),
                HorizontalAlignment.Center,
                VerticalAlignment.Center),
                itemGrid,
                0,
                0,
                1,
                1);
        }

        /// <summary>
        /// Draws the portion of the items in the list that can currently be viewed.
        /// </summary>
        private void DrawPage()
        {
            // Every card from the previous page is removed before the new page's cards are added.
            itemGrid.Children.Clear();

            for (int x = 0; x <= columnCount - 1; x++)
            {
                for (int y = 0; y <= rowCount - 1; y++)
                {
                    // Index of the item we're currently trying to draw
                    int z = (pageIndex * columnCount * rowCount) + (y * columnCount) + x;

                    // This break leaves only the row loop, so the remaining columns are still
                    // tried. On the last page, later columns can still have items in their upper
                    // rows.
                    if (z >= items.Count)
                    {
                        // no more items to show
                        break;
                    }

                    WpfUtil.AddToGrid(new ItemView(items[z])
                    {
                        Margin = new Thickness(
                            20d,
                            30d,
                            20d,
                            30d),
                        HorizontalAlignment = HorizontalAlignment.Left
                    },
                        itemGrid,
                        x,
                        y,
                        1,
                        1);
                }
            }
        }
    }
}
