using System.Windows.Controls;

namespace App.Views
{
  /// <summary>
  /// Button whose caption is a text: the Power BI file picker (TypifiedPathsControl) keeps the chosen file path in it
  /// and reads it back as its FilePath.
  /// </summary>
  internal sealed class CaptionButton : Button
  {
    /// <summary>
    /// The caption the button shows (null when the button shows no text).
    /// </summary>
    public string Text
    {
      get { return this.Content as string; }
      set { this.Content = value; }
    }
  }
}
