/// <summary>
/// A connector item shown as a title, an optional subtitle and a highlightable content label, with
/// a rectangle that marks selection. The constructor sets each element's Tag to this view, so the
/// view can be reached from its element. It also copies the current Title into the title block and
/// gives the content the spare highlight brush. IsSelected highlights the content and shows or
/// hides the border, and OnSelectionChanged shows or hides the three elements.
/// </summary>
internal sealed class ObjectItemView : ConnectorItem {
  private System.Windows.Controls.TextBlock titleBlock;

  private System.Windows.Controls.TextBlock subtitleBlock;
  private Views.HighlightLabel contentElement;

  private System.Windows.Shapes.Rectangle selectionBorder;

  public ObjectItemView(ConnectorKind kind, System.Windows.Controls.TextBlock title, System.Windows.Controls.TextBlock subtitle, Views.HighlightLabel content, System.Windows.Shapes.Rectangle border) : base(kind) {
    SetTitleBlock(title);
    SetSubtitleBlock(subtitle);
    SetContentElement(content);
    TitleBlock().Tag = this;
    ContentElement().Tag = this;
    // Only the subtitle is checked for null; the title and content blocks are used unconditionally
    // here and in the other members.
    if (SubtitleBlock() != null) {
      SubtitleBlock().Tag = this;
    }

    // Title comes from the base ConnectorItem; ApplyTitleArgument copies it again after the base
    // has applied a new title.
    TitleBlock().Text = Title;
    SetSelectionBorder(border);
    ContentElement().SetHighlightBrush(ConnectorItem.GetSpareBrush());
  }


  public System.Windows.Controls.TextBlock TitleBlock() {
    return titleBlock;
  }
  private void SetTitleBlock(System.Windows.Controls.TextBlock block) {
    titleBlock = block;
  }

  public System.Windows.Controls.TextBlock SubtitleBlock() {
    return subtitleBlock;
  }
  private void SetSubtitleBlock(System.Windows.Controls.TextBlock block) {
    subtitleBlock = block;
  }

  public Views.HighlightLabel ContentElement() {
    return contentElement;
  }
  private void SetContentElement(Views.HighlightLabel element) {
    contentElement = element;
  }

  public System.Windows.Shapes.Rectangle SelectionBorder() {
    return selectionBorder;
  }
  private void SetSelectionBorder(System.Windows.Shapes.Rectangle border) {
    selectionBorder = border;
  }

  public override void ApplyTitleArgument(string title) {
    base.ApplyTitleArgument(title);
    TitleBlock().Text = Title;
  }

  public override void OnSelectionChanged(bool selected) {
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(selected, new System.Windows.UIElement[] { TitleBlock(), SubtitleBlock(), ContentElement() });
  }

  public override bool IsSelected
  {
    get
    {
      return base.IsSelected;
    }
    set
    {
      // The base state is stored first, then the content highlight and the border follow the same
      // value: the border shows only while the item is selected.
      base.IsSelected = value;
      ContentElement().IsHighlighted = value;
      Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(value, new System.Windows.UIElement[] { SelectionBorder() });
    }
  }
}
