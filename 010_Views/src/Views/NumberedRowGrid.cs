/*
 * Lays out a two-column list in a Grid: a marker column sized to its content and a star column for
 * label text, with one row per string in the labels array. Rows are built when the control raises
 * Loaded, so labels and IsNumbered must be set before then. When IsNumbered is true each marker is
 * a circle holding its 1-based position; otherwise it is a bullet shape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

using static global::ResourceStrings;
namespace Views
{
    internal sealed class NumberedRowGrid : Grid
    {
        #region Constructors

        public NumberedRowGrid()
        {
            Loaded += (sender, e) => { BuildRows(); };
        }

        #endregion

        #region Properties

        public bool IsNumbered { get; set; } = false;

        private string[] labels = Array.Empty<string>();

        public string[] GetLabels() { return labels; }

        public void SetLabels(string[] value) { labels = value; }

        #endregion

        #region Private

        private void BuildRows()
        {
            // Column 0 holds the markers and auto-sizes to them, and column 1 takes the remaining
            // width for the labels.
            WpfUtil.AddGridColumns(this, GridLength.Auto, new GridLength(1, GridUnitType.Star));

            // A null or empty array adds the columns but no rows.
            if (!CollectionUtil.IsListNullOrEmpty(GetLabels()))
            {
                for (var index = 0; index <= GetLabels().Length - 1; index++)

                {
                    WpfUtil.AddGridRow(this);


                    if (IsNumbered)
                    {
                        var circle = new Ellipse
                        {
                            Width = 23,
                            Height = 23,
                            Fill = (Brush)FindResource(GetString(-1197611309)),
                            Stroke = (Brush)FindResource(GetString(-1197538354)),
                            StrokeThickness = 1.5,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        var number = new TextBlock();
                        // Numbering starts at 1, so for labels ["a", "b"] the markers read "1" and
                        // "2".
                        number.Text = (index + 1).ToString();
                        number.FontWeight = FontWeights.Bold;
                        number.Foreground = (Brush)FindResource(GetString(-1197538354));
                        number.HorizontalAlignment = HorizontalAlignment.Center;
                        number.VerticalAlignment = VerticalAlignment.Center;

                        WpfUtil.AddToGrid(circle, this, 0, RowDefinitions.Count - 1, 1, 1);
                        // The number goes into the same cell after the circle, so it is drawn on
                        // top of it. RowDefinitions.Count - 1 is the row just added.
                        WpfUtil.AddToGrid(number, this, 0, RowDefinitions.Count - 1, 1, 1);
                    }
                    else
                    {
                        var bullet = new Path
                        {
                            Fill = (Brush)FindResource(GetString(-1197538387)),
                            Data = bulletGeometry.Value,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        WpfUtil.AddToGrid(bullet, this, 0, RowDefinitions.Count - 1, 1, 1);
                    }


                    

                    // The margin of 10 keeps the text apart from the marker column.
                    var label = ControlFactory.CreateTextBlock(GetLabels()[index], new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false);                    
                    WpfUtil.AddToGrid(label, this, 1, RowDefinitions.Count - 1, 1, 1);
                }
            } 
        }
        #endregion

        /// <summary>
        /// Parsed on first use and then reused for every bullet this grid creates.
        /// </summary>
        private readonly Lazy<Geometry> bulletGeometry =
            new Lazy<Geometry>(() => Geometry.Parse(GetString(-1197718873)));
    }
}
