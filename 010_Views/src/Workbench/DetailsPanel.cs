/*
 * Builds a two-column, vertically scrolling grid of text with a full-width header, label and value
 * rows, and notes in the value column. Each Add call appends an auto-height row and places its
 * text in the newest row, so entries appear in call order. Clear removes both rows and children so
 * the panel can be filled again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Workbench
{
    internal sealed class DetailsPanel : UserControl
    {
        private Grid mainGrid = new Grid();
        
        public DetailsPanel()
        {
            // The first column sizes to its labels and the second takes the remaining width.
            WpfUtil.AddGridColumns(mainGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            Content = ControlFactory.CreateContentScroller(mainGrid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
        }

        public void Clear()
        {
            mainGrid.RowDefinitions.Clear();
            mainGrid.Children.Clear();
        }
        
        /// <summary>
        /// An empty message adds no row; a non-empty one spans both columns.
        /// </summary>
        public void AddHeader(string error)
        {
            if (string.IsNullOrEmpty(error) == false)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(error, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, true, null),
                                mainGrid,
                                0, mainGrid.RowDefinitions.Count - 1,
                                2, 1);
            }
        }

        /// <summary>
        /// Adds a row even when both texts are empty, which leaves a blank row. The label gets a
        /// trailing colon when it lacks one, so "Name" shows as "Name:".
        /// </summary>
        public void AddRow(string columns, string mappedColumns)
        {
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (string.IsNullOrEmpty(columns) == false)
            {
                WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(StringUtil.AppendIfNotEndsWith(columns, ":", false), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null),
                                    mainGrid,
                                        0, mainGrid.RowDefinitions.Count - 1,
                                        1, 1);
            }

            if (string.IsNullOrEmpty(mappedColumns) == false)
            {
                WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(mappedColumns, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null),
                                    mainGrid,
                                        1, mainGrid.RowDefinitions.Count - 1,
                                        1, 1);
            }
        }
        
        /// <summary>
        /// The note sits only in the value column, under the values, and is drawn with a brush
        /// looked up from resources.
        /// </summary>
        public void AddNote(string message)
        {
            if (string.IsNullOrEmpty(message) == false)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(message, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, (Brush)FindResource(ResourceKeys.Get(155906386))),
                                         mainGrid,
                                         1, mainGrid.RowDefinitions.Count - 1,
                                         1, 1);
            }
        }
    }
}
