using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

/// <summary>
/// The content of the popup: the action in the header part (its caption and note), the dependency in the
/// details part (its name and note), and the line that connects the two parts.
/// </summary>
internal sealed partial class NotificationPopup
{
    /// <summary>
    /// Builds the popup anew for an action. For the kinds whose connector runs above the table (a source or a
    /// union) the details part is drawn above the action, for the others below it.
    /// </summary>
    private void UpdateContent(ActionBase action, DependencyKind kind, ImageSource leftImage, ImageSource rightImage, string caption, string note, string details)
    {
        bool headerOnTop = !DependencyConnectorBase.IsUpperRouteKind(kind);
        BuildLayout(true, true, headerOnTop, true, false);

        this.leftImage.Source = leftImage;
        this.rightImage.Source = rightImage;
        this.captionTextBlock.Text = caption;
        this.captionNoteView.SetNote(action?.Note);

        this.detailsTextBlock.Text = details;
        this.detailsNoteView.SetNote(note);
    }

    /// <summary>
    /// Draws the line between the header and the details part down the middle of the connector canvas, with a
    /// mark at the end that touches each part asked for (square or round, as the parts' corners); a
    /// highlighted connector is drawn thicker.
    /// </summary>
    private void DrawConnector(Canvas canvas, bool squareCorners, bool connectStart, bool headerOnTop, bool connectEnd, bool highlight)
    {
        var brush = (Brush)Application.Current.FindResource("HighlightStroke");
        double thickness = highlight ? 2 : 1;
        double x = canvas.Width / 2;

        var line = new Line
        {
            X1 = x,
            Y1 = 0,
            X2 = x,
            Y2 = canvas.Height,
            Stroke = brush,
            StrokeThickness = thickness,
            SnapsToDevicePixels = true
        };
        canvas.Children.Add(line);

        // The start is the end at the header part.
        double startY = headerOnTop ? 0 : canvas.Height;
        double endY = headerOnTop ? canvas.Height : 0;

        if (connectStart)
            AddConnectorMark(canvas, x, startY, squareCorners, brush);
        if (connectEnd)
            AddConnectorMark(canvas, x, endY, squareCorners, brush);
    }

    private static void AddConnectorMark(Canvas canvas, double x, double y, bool square, Brush brush)
    {
        const double size = 6;
        Shape mark = square ? new Rectangle() : new Ellipse();
        mark.Width = size;
        mark.Height = size;
        mark.Fill = brush;
        Canvas.SetLeft(mark, x - size / 2);
        Canvas.SetTop(mark, y - size / 2);
        canvas.Children.Add(mark);
    }
}
