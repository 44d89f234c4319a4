/*
 * Node item that binds a header, a highlightable body and an optional connector group to one
 * ConnectorKind. It colours the header icon by kind and keeps the header text in step with Title.
 * It forwards selection to the body's highlight and to the connector's state.
 */
using System.Windows;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class NodeView : ConnectorItem
{
    private IconLabelGrid header;
    private HighlightLabel body;
    private ElementGroup connector;

    public NodeView(ConnectorKind kind, IconLabelGrid header, HighlightLabel body, ElementGroup connector = null)
        : base(kind)
    {
        SetHeader(header);
        SetBody(body);
        SetConnector(connector);

        GetHeader().SetIconFill(ConnectorItem.GetBrushFor(kind));
        GetBody().SetHighlightBrush(ConnectorItem.GetSpareBrush());

        // Each element's Tag points back to this node, so code holding only the element can reach
        // it; the connector is tagged only when present.
        if (GetConnector() != null)
        {
            GetConnector().Tag = this;
        }
        GetBody().Tag = this;
        GetHeader().Tag = this;
        GetHeader().Text = Title;
    }

    public IconLabelGrid GetHeader()
    {
        return header;
    }

    private void SetHeader(IconLabelGrid value)
    {
        header = value;
    }

    public HighlightLabel GetBody()
    {
        return body;
    }

    private void SetBody(HighlightLabel value)
    {
        body = value;
    }

    public ElementGroup GetConnector()
    {
        return connector;
    }

    private void SetConnector(ElementGroup value)
    {
        connector = value;
    }

    public override void ApplyTitleArgument(string title)
    {
        // The base handles the title first, so the header shows the updated Title.
        base.ApplyTitleArgument(title);
        GetHeader().Text = Title;
    }

    public override void OnSelectionChanged(bool visible)
    {
        WpfUtil.SetVisibility(visible, new UIElement[] { GetHeader(), GetBody() });
        // Header and body visibility follow the flag; the connector, if any, shows or hides its
        // borders.
        GetConnector()?.SetBordersVisible(visible);
    }

    public override bool IsSelected
    {
        get
        {
            return base.IsSelected;
        }
        set
        {
            base.IsSelected = value;
            GetBody().IsHighlighted = value;
            if (GetConnector() != null)
            {
                GetConnector().IsSelected = value;
            }
        }
    }
}
