/*
 * Splits its text into plain and highlighted runs once, when the control is initialized, painting
 * the run between StartIndex and EndIndex with a yellow background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Dialogs
{
  /// <summary>
  /// Text block that highlights the text between a start and an end index
  /// </summary>
  internal sealed class HighlightedTextBlock : TextBlock
  {
    /// <summary>
    /// Both properties are registered without metadata or change callbacks, so setting an index
    /// after initialization does not rebuild the runs.
    /// </summary>
    public static readonly DependencyProperty StartIndexProperty = DependencyProperty.Register("StartIndex", typeof(int?), typeof(HighlightedTextBlock));
    public static readonly DependencyProperty EndIndexProperty = DependencyProperty.Register("EndIndex", typeof(int?), typeof(HighlightedTextBlock));

    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);

      // The text is captured and then cleared so that the runs added below are the only content.
      string text = this.Text;
      this.Text = string.Empty;
      this.Inlines.Clear();

      // If either index is null, the text is shown as a single plain run.
      if (this.StartIndex == null || this.EndIndex == null)
      {
        this.Inlines.Add(new Run() { Text = text });
      }
      if (this.StartIndex != null)
      {
        if (this.EndIndex != null)
        {
          string first = text.Substring(0, StartIndex.Value);
          // EndIndex is inclusive: for "abcdef" with StartIndex 1 and EndIndex 3 the runs are "a",
          // highlighted "bcd", and "ef". Substring throws ArgumentOutOfRangeException unless 0 <=
          // StartIndex <= EndIndex + 1 and EndIndex is less than the text length.
          string second = text.Substring(StartIndex.Value, EndIndex.Value - StartIndex.Value + 1);
          string third = text.Substring(EndIndex.Value + 1);

          this.Inlines.Add(new Run() { Text = first });
          this.Inlines.Add(new Run() { Text = second, Background = Brushes.Yellow });
          this.Inlines.Add(new Run() { Text = third });
        }
      }
    }

    public int? StartIndex
    {
      get { return (int?)GetValue(StartIndexProperty); }
      set { SetValue(StartIndexProperty, value); }
    }

    public int? EndIndex
    {
      get { return (int?)GetValue(EndIndexProperty); }
      set { SetValue(EndIndexProperty, value); }
    }
  }
}
