/*
 * A drag operation that previews text in the view's document: OnStart inserts the text at a
 * character index, and OnEnd takes the same span out again. Both rebuild the whole text, reapply
 * wrapping when it is on, and move the caret.
 */
using System.Security.Cryptography;
using System.Windows;
using Morph.CSContracts.Util;

internal sealed class TextInsertAction : DragOperation
{
    private readonly int _characterIndex;
    private readonly bool _placeCaretAfterInsertion;
    private readonly string _insertionText = string.Empty;       

    public TextInsertAction(TextEditorView view, Point memoLocation, Point popupLocation, int characterIndex, string insertionText, bool placeCaretAfterInsertion = true)
        : base(view, memoLocation, popupLocation)
    {
        this._characterIndex = characterIndex;
        this._placeCaretAfterInsertion = placeCaretAfterInsertion;
        this._insertionText = insertionText;
    }

    public override void OnStart()
    {
        string existingText = this.GetView().GetDocument().ToString();
        
        // Example: "abcd" at index 2 with "XY" becomes "abXYcd". The caret then goes to 4, or
        // stays at 2 when placeCaretAfterInsertion is false.
        string beforeText = StringUtil.Left(existingText, this._characterIndex);
        string afterText = StringUtil.RightFrom(existingText, this._characterIndex);

        existingText = beforeText + this._insertionText + afterText;

        this.GetView().GetDocument().SetText(existingText);

        if (this.GetView().GetDocument().GetIsWrapped())
        {
            this.GetView().GetDocument().ApplyWrapWidth();
        }

        if (this._placeCaretAfterInsertion)
        {
            this.GetView().MoveCaret(this._characterIndex + this._insertionText.Length);
        }
        else
        {
            this.GetView().MoveCaret(this._characterIndex);
        }
        
    }

    public override void OnEnd()
    {
        // Update the main memo
        string existingText = this.GetView().GetDocument().ToString();
       
        string beforeText = StringUtil.Left(existingText, this._characterIndex);
        // Skips insertionText.Length characters after the index, so "abXYcd" turns back into
        // "abcd". This undoes the insertion only if the text up to the end of the inserted span
        // has not changed since OnStart.
        string afterText = StringUtil.RightFrom(existingText, this._characterIndex + this._insertionText.Length);

        existingText = beforeText + afterText;

        this.GetView().GetDocument().SetText(existingText);

        if (this.GetView().GetDocument().GetIsWrapped())
        {
            this.GetView().GetDocument().ApplyWrapWidth();
        }

        this.GetView().MoveCaret(this._characterIndex);
    }
}
