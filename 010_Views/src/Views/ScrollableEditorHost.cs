/*
 * Wraps a TextBuffer in a ScrollContainer and makes the wrapper this control's content. Each
 * public method forwards one-to-one to a buffer member, covering text, lines, columns, scroll
 * offset and movement. The callback passed to the buffer through bwk in the constructor is
 * re-raised as this control's ContentChanged event, with the host as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Transformations;

namespace Views
{
  internal sealed class ScrollableEditorHost : UserControl
  {
    private TextBuffer PART_TextEditorContent;
    private ScrollContainer PART_ScrollViewer;

    public ScrollableEditorHost()
    {
      // Neither the host nor its scroll container takes focus on its own.
      IsTabStop = false;
      PART_TextEditorContent = new TextBuffer();
      PART_TextEditorContent.bwk(delegate (Object sender, EventArgs e)
      {
        this.onRulerModelChanged();
      });
      this.PART_ScrollViewer = new ScrollContainer
      {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        CanContentScroll = true,
        Focusable = false,
        Content = this.PART_TextEditorContent
      };
      // The buffer is given its container as ScrollOwner before the container becomes this
      // control's Content.
      PART_TextEditorContent.ScrollOwner = this.PART_ScrollViewer;
      this.Content = this.PART_ScrollViewer;
    
    
      // FindResource throws if the brush key cannot be reached from this control.
      Background = (Brush)this.FindResource("MorphTransparentBrush");

    }

    public void AppendText(String text)
    {
      PART_TextEditorContent.bvr(text);
    }

    public void AddLine(String text)
    {
      PART_TextEditorContent.bvs(text);
    }

    public void ClearText()
    {
      PART_TextEditorContent.bvt();
    }

    public void ResetLines()
    {
      PART_TextEditorContent.bvu();
    }

    public int GetLineCount()
    {
      return PART_TextEditorContent.bvw();
    }

    public int GetCurrentLine()
    {
      return PART_TextEditorContent.bwj();
    }

    public FixedWidthColumnCollection GetColumns()
    {
      return this.PART_TextEditorContent.buw();
    }

    public void SetColumns(FixedWidthColumnCollection columns)
    {
      this.PART_TextEditorContent.bux(columns);
    }

    public int GetScrollOffset()
    {
      return PART_TextEditorContent.bvl();
    }

    public void SetScrollOffset(int value)
    {
      PART_TextEditorContent.bvm(value);
    }

    private void onRulerModelChanged()
    {
      this.RaiseContentChanged();
    }

    public event EventHandler ContentChanged;

    protected void RaiseContentChanged()
    {
      // Copying the delegate first means a handler removed between the null check and the call
      // cannot cause a null dereference.
      EventHandler handler = this.ContentChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    public void MoveUp()
    {
      PART_TextEditorContent.bwb();
    }

    public void MoveDown()
    {
      PART_TextEditorContent.bwc();
    }

    public void MoveToEnd()
    {
      PART_TextEditorContent.bwd();
    }

    public bool CanMoveUp()
    {
      return this.PART_TextEditorContent.bvy();
    }

    public bool CanMoveDown()
    {
      return this.PART_TextEditorContent.bwa();
    }

    public bool IsAtEnd()
    {
      return this.PART_TextEditorContent.bvz();
    }
  }
}
