/*
 * Popup that shows an action as a rounded header part and a details part, joined by a 20 by 50
 * connector canvas. BuildLayout builds the whole visual tree and replaces Child. The two border
 * builders store their images, text blocks and note views in fields, which stay null until
 * BuildLayout has run. ShowAction defers work through ShowAfterDelay. When that work runs, it asks
 * the optional details provider for two strings and passes them, together with the action, kind,
 * images and caption, to UpdateContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Popup describing an action with a header part and a details part.
/// </summary>
internal sealed partial class NotificationPopup : TooltipPopup
{
    private Image leftImage;
    private Image rightImage;
    private TextBlock captionTextBlock;
    private NoteLinkView captionNoteView;
    private Image detailsImage;
    private TextBlock detailsTextBlock;
    private NoteLinkView detailsNoteView;
    /// <summary>
    /// Returns a pair of strings that ShowAction passes on as the details text; it may be unset.
    /// </summary>
    private Func<Tuple<string, string>> detailsProvider;

    public NotificationPopup()
    {
        // Needed so the area outside the rounded border and its shadow can be transparent instead
        // of filled.
        AllowsTransparency = true;
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        // Caps the popup width at 350 regardless of caption or details length.
        MaxWidth = 350;
    }

    private void BuildLayout(bool squareCorners, bool connectStart, bool headerOnTop, bool connectEnd, bool highlight)
    {
        Grid grid = new Grid();
        // The three rows hold the header, the connector and the details; the header and details
        // swap between the first and last rows.
        WpfUtil.AddGridRows(grid, new GridLength[] { GridLength.Auto, GridLength.Auto, GridLength.Auto });
        Border border = ControlFactory.CreateBorder(grid, ResourceStrings.ResolveString(548576090), ResourceStrings.ResolveString(548411319), null, null, null, null);
        border.Effect = ControlFactory.CreateShadowEffect(2, 1d);
        // Each call replaces the previous content and rebinds every control field to the new
        // controls.
        Child = border;

        // Header part.
        Border header = CreateHeaderBorder(squareCorners);
        // With headerOnTop the margins are 10 at the top and 0 at the bottom, so the header meets
        // the connector below it; otherwise the two are reversed.
        header.Margin = new Thickness(10, headerOnTop ? 10 : 0, 10, headerOnTop ? 0 : 10);
        // The header goes in row 0 when on top and in row 2 otherwise; the connector always sits
        // in row 1 between the two parts.
        WpfUtil.AddToGrid(header, grid, 0, headerOnTop ? 0 : 2, 1, 1);

        // Connector between the parts.
        Canvas connector = new Canvas
        {
            Width = 20,
            Height = 50
        };
        DrawConnector(connector, squareCorners, connectStart, headerOnTop, connectEnd, highlight);
        WpfUtil.AddToGrid(connector, grid, 0, 1, 1, 1);

        // Details part.
        Border details = CreateDetailsBorder();
        // Mirrors the header margins, so the outer edge gets 10 and the edge facing the connector
        // gets 0.
        details.Margin = new Thickness(10, headerOnTop ? 0 : 10, 10, headerOnTop ? 10 : 0);
        WpfUtil.AddToGrid(details, grid, 0, headerOnTop ? 2 : 0, 1, 1);
    }

    private Border CreateHeaderBorder(bool squareCorners)
    {
        Grid grid = new Grid();
        // The caption column takes the remaining width between two auto-sized 16 by 16 images.
        WpfUtil.AddGridColumns(grid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto });
        WpfUtil.AddGridRows(grid, new GridLength[] { GridLength.Auto, GridLength.Auto, GridLength.Auto });

        this.leftImage = ControlFactory.CreateImage(null, 16, 16, new Thickness(10, 10, 0, 10), HorizontalAlignment.Left, VerticalAlignment.Center, null);
        WpfUtil.AddToGrid(this.leftImage, grid, 0, 0, 1, 1);

        this.captionTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
        WpfUtil.AddToGrid(this.captionTextBlock, grid, 1, 0, 1, 1);

        this.rightImage = ControlFactory.CreateImage(null, 16, 16, new Thickness(0, 10, 10, 10), HorizontalAlignment.Left, VerticalAlignment.Center, null);
        WpfUtil.AddToGrid(this.rightImage, grid, 2, 0, 1, 1);

        this.captionNoteView = new NoteLinkView { Margin = new Thickness(10, 0, 10, 10) };
        WpfUtil.AddToGrid(this.captionNoteView, grid, 1, 2, 1, 1);

        string background = ResourceStrings.ResolveString(548603395);
        // squareCorners picks both the border brush and the radius, 2 instead of 20.
        string borderBrush = squareCorners ? ResourceStrings.ResolveString(548446423) : ResourceStrings.ResolveString(548446524);
        CornerRadius cornerRadius = squareCorners ? new CornerRadius(2) : new CornerRadius(20);
        return ControlFactory.CreateBorder(grid, background, borderBrush, null, null, cornerRadius, null);
    }

    private Border CreateDetailsBorder()
    {
        Grid grid = new Grid();
        WpfUtil.AddGridColumns(grid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });
        WpfUtil.AddGridRows(grid, new GridLength[] { GridLength.Auto, GridLength.Auto });

        this.detailsImage = ControlFactory.CreateImage(null, 24, 24, new Thickness(10), HorizontalAlignment.Left, VerticalAlignment.Top, null);
        WpfUtil.AddToGrid(this.detailsImage, grid, 0, 0, 1, 1);

        this.detailsTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(0, 10, 10, 10), HorizontalAlignment.Stretch, VerticalAlignment.Top, true, false, false, null, null);
        WpfUtil.AddToGrid(this.detailsTextBlock, grid, 1, 0, 1, 1);

        this.detailsNoteView = new NoteLinkView { Margin = new Thickness(0, 0, 10, 10) };
        WpfUtil.AddToGrid(this.detailsNoteView, grid, 1, 1, 1, 1);

        return ControlFactory.CreateBorder(grid, ResourceStrings.ResolveString(548603395), ResourceStrings.ResolveString(548446524), null, null, null, null);
    }

    public void ShowAction(ActionBase action, DependencyKind kind, ImageSource leftImage, ImageSource rightImage, string caption)
    {
        ShowAfterDelay(() =>
        {
            // The provider is read when the delayed work runs, not when ShowAction is called. A
            // null provider or a null result passes null for both detail strings.
            Tuple<string, string> details = GetDetailsProvider()?.Invoke();
            UpdateContent(action, kind, leftImage, rightImage, caption, details?.Item1, details?.Item2);
        });
    }

    public Func<Tuple<string, string>> GetDetailsProvider()
    {
        return this.detailsProvider;
    }

    public void SetDetailsProvider(Func<Tuple<string, string>> detailsProvider)
    {
        this.detailsProvider = detailsProvider;
    }
}
