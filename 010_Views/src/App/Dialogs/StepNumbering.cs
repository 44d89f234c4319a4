/*
 * A grid that lays out step labels one per row, with a marker in an auto-width left column and the
 * label in a star-width right column. ShowNumbers chooses whether the marker is a numbered circle
 * or an arrow shape. Rows are built on the Loaded event from the values set at that moment, so
 * ShowNumbers and SetLabels must be called before loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
  internal sealed class StepNumbering : Grid
  {
    private bool _showNumbers = false;
    private string[] _steps = new string[0];
    /// <summary>
    /// Lazy so the arrow path is parsed once per instance, and only when an arrow row is built; all
    /// arrow rows share that geometry.
    /// </summary>
    private readonly Lazy<Geometry> _arrowGeometry = new Lazy<Geometry>(() => Geometry.Parse("M27.2,4.2 L27.6,20.1 5.3,24.7 z"));

    public StepNumbering()
    {
      this.Loaded += this.StepNumbering_Loaded;
    }

    public bool ShowNumbers
    {
      get { return _showNumbers; }
      set { _showNumbers = value; }
    }

    public string[] GetLabels()
    {
      return _steps;
    }

    public void SetLabels(string[] value)
    {
      _steps = value;
    }

    private void StepNumbering_Loaded(object sender, RoutedEventArgs e)
    {
      this.InitializeControls();
    }

    private void InitializeControls()
    {
      WpfUtil.AddGridColumns(this, GridLength.Auto, new GridLength(1, GridUnitType.Star));

      // Null or empty labels leave only the two columns.
      if (!CollectionUtil.IsListNullOrEmpty(this.GetLabels()))
      {
        for (int i = 0; i <= this.GetLabels().Length - 1; i++)
        {
          WpfUtil.AddGridRow(this);

          // The ellipse and number share a cell, and the number is added second so it renders
          // above the circle. Numbers are one-based: label 0 shows "1". FindResource throws if a
          // brush key is not found.
          if (this.ShowNumbers)
          {
            var ellipse = new Ellipse { Width = 23, Height = 23, Fill = (Brush)FindResource("DesignerBrush"), Stroke = (Brush)FindResource("DesignerRectangleBrush"), StrokeThickness = 1.5, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var num = new TextBlock();
            num.Text = (i + 1).ToString();
            num.FontWeight = FontWeights.Bold;
            num.Foreground = (Brush)FindResource("DesignerRectangleBrush");
            num.HorizontalAlignment = HorizontalAlignment.Center;
            num.VerticalAlignment = VerticalAlignment.Center;
            // RowDefinitions.Count - 1 is the row added at the start of this pass.
            WpfUtil.AddToGrid(ellipse, this, 0, this.RowDefinitions.Count - 1, 1, 1);
            WpfUtil.AddToGrid(num, this, 0, this.RowDefinitions.Count - 1, 1, 1);
          }
          else
          {
            WpfUtil.AddToGrid(new Path { Fill = (Brush)FindResource("DesignerPathBrush"), Data = _arrowGeometry.Value, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, this, 0, this.RowDefinitions.Count - 1, 1, 1);
          }

          WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(this.GetLabels()[i], new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false), this, 1, this.RowDefinitions.Count - 1, 1, 1);
        }
      }
    }
  }
}
