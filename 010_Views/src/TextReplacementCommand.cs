using System.Windows;
using Morph.CSContracts.Util;

/// <summary>
/// Drag step that edits the document text directly: OnStart writes the removal string over the
/// dropped text, OnEnd takes the removal string out again and inserts the drop string.
/// </summary>
internal sealed class TextReplacementCommand : DragOperation
{
    private readonly int colToDropAt;
    private readonly int dropPenLinesToRemove;

    /// <summary>
    /// This is the string that we need to drop in the text where the
    /// column needs to go
    /// </summary>
    private readonly string pencilStringToDrop = string.Empty;

    /// <summary>
    /// This is the string that we need to drop in the text when removing an item when
    /// the item being dragged is dropped elsewhere in the editor
    /// </summary>
    private readonly string pencilStringToRemove = string.Empty;

    /// <summary>
    /// insertCol and remCol are character offsets into the whole document text, not columns of a
    /// line.
    /// </summary>
    public TextReplacementCommand(
        TextEditorView view,
        Point corner,
        Point colourMenuCenter,
        int insertCol,
        string replString,
        int remCol,
        string remString) : base(view, corner, colourMenuCenter)
    {
        this.colToDropAt = insertCol;
        this.pencilStringToDrop = replString;
        this.dropPenLinesToRemove = remCol;
        this.pencilStringToRemove = remString;
    }

    public override void OnStart()
    {
        string text = this.GetView().GetDocument().ToString();
        string left = StringUtil.Left(text, this.colToDropAt);
        // Skips past the length of the drop string, so that span is replaced by the removal string
        // rather than shifted.
        string right = StringUtil.RightFrom(text, this.colToDropAt + this.pencilStringToDrop.Length);
        text = left + this.pencilStringToRemove + right;
        this.GetView().GetDocument().SetText(text);
        if (this.GetView().GetDocument().GetIsWrapped())
        {
            this.GetView().GetDocument().ApplyWrapWidth();
        }
        // Caret goes to the start of the replaced span.
        this.GetView().MoveCaret(this.colToDropAt);
    }

    public override void OnEnd()
    {
        string text = this.GetView().GetDocument().ToString();
        string right;
        // The removal span is cut first, so colToDropAt is applied to the text after removal; a
        // removal before the drop point shifts where the insert lands.
        if (!string.IsNullOrEmpty(this.pencilStringToRemove))
        {
            string removeLeft = StringUtil.Left(text, this.dropPenLinesToRemove);
            string removeRight = StringUtil.RightFrom(text, this.dropPenLinesToRemove + this.pencilStringToRemove.Length);
            text = removeLeft + removeRight;
        }
        string left = StringUtil.Left(text, this.colToDropAt);
        right = StringUtil.RightFrom(text, this.colToDropAt);
        text = left + this.pencilStringToDrop + right;
        this.GetView().GetDocument().SetText(text);
        if (this.GetView().GetDocument().GetIsWrapped())
        {
            this.GetView().GetDocument().ApplyWrapWidth();
        }
        // Caret lands just after the inserted text.
        this.GetView().MoveCaret(this.colToDropAt + this.pencilStringToDrop.Length);
    }
}
