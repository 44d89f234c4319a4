using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common;

namespace Views {
/// <summary>
/// A grid that lists labels, each marked by a numbered circle or by an arrow.
/// </summary>
internal sealed class NumberedMarkerGrid : Grid {
public NumberedMarkerGrid() {
this.Loaded += OnLoaded;
}
private bool useCircles;
/// <summary>
/// Apply circles with numbers as row indexes if true.
/// </summary>
public bool UseNumberedCircles {
    get => useCircles;
    set => useCircles = value;
}
private string[] texts = new string[] { };
public string[] GetItemLabels() {
return texts;
}

public void SetItemLabels(string[] value) {
texts = value;
}

/// <summary>
/// Lazy parses the arrow geometry only once per grid, and only when an arrow row is actually built.
/// </summary>
private readonly Lazy<Geometry> arrowIcon = new Lazy<Geometry>(() => Geometry.Parse(ResourceStrings.ResolveString(548576096)));
private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
this.Loaded -= OnLoaded;
BuildLayout();
}

/// <summary>
/// Runs on the first Loaded event only; a grid that is unloaded and loaded again keeps the
/// columns and rows it already built.
/// </summary>
private void BuildLayout() {
// Create two columns: one for the markers and one for the labels
var colDefs = new GridLength[] {GridLength.Auto, new GridLength(1.0, GridUnitType.Star)};
this.AddGridColumns(colDefs);
if (!GetItemLabels().IsListNullOrEmpty()) {
// Labels must be set before the grid loads; an empty or null array leaves only the two columns.
for (int i = 0; i < GetItemLabels().Length; i++) {
    this.AddGridRow();
    // This is read only when the layout is built, so setting it after load has no visible effect.
    if (useCircles) {
        // Create a circle and label
        var ellipse = new Ellipse {
            Width = 23,
            Height = 23,
            Fill = (Brush)FindResource(ResourceStrings.ResolveString(548603395)),
            Stroke = (Brush)FindResource(ResourceStrings.ResolveString(548420837)),
            StrokeThickness = 1.5,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Markers are 1-based, so the third label shows "3". The ellipse is added before the
        // number so the number draws on top of it.
        var textBlock = new TextBlock {
            Text = (i + 1).ToString(),
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource(ResourceStrings.ResolveString(548420837)),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The row just added is always the last one, so Count - 1 addresses the current row
        // whether or not the grid held rows before.
        ellipse.AddToGrid(this, 0, RowDefinitions.Count - 1);
        textBlock.AddToGrid(this, 0, RowDefinitions.Count - 1);
    } else {
        var path = new Path {
            Fill = (Brush)FindResource(ResourceStrings.ResolveString(548420740)),
            Data = arrowIcon.Value,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        path.AddToGrid(this, 0, RowDefinitions.Count - 1);
    }
    // Label in the second column
    var label = ControlFactory.CreateTextBlock(GetItemLabels()[i], new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
    label.AddToGrid(this, 1, RowDefinitions.Count - 1);
}
}
}
}
}
