/*
 * An undoable indent step on a text editor view. Each tuple pairs a line index with a count of
 * spaces. OnStart prepends that many spaces to each listed line, and OnEnd removes that many
 * characters from the left of the same lines. Both methods re-tokenize every changed line,
 * invalidate the document segments, reflow the view and then move the caret.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;

internal sealed class IndentCommand : DragOperation
{
    #region fields
    /// <summary>
    /// The constructor replaces this initializer with the caller's list, which is kept by
    /// reference, so later changes the caller makes to that list show up here.
    /// </summary>
    private readonly List<Tuple<int, int>> _linesActioned = new List<Tuple<int, int>>();
    private readonly int _undoCaretPosition;
    private readonly int _redoCaretPosition;
    #endregion

    #region ctor

    ///<summary>Initializes a new instance of the IndentCommand class.</summary>
    ///<param name="view">Editor view</param>
    ///<param name="start">Start point</param>
    ///<param name="end">End point</param>
    ///<param name="linesActioned">Lines actioned</param>
    ///<param name="undoCaretPosition">Undo caret position</param>
    ///<param name="redoCaretPosition">Redo caret position</param>
    public IndentCommand(TextEditorView view,
        Point start,
        Point end,
        List<Tuple<int, int>> linesActioned,
        int undoCaretPosition,
        int redoCaretPosition) : base(view, start, end)
    {
        _linesActioned = linesActioned;
        _undoCaretPosition = undoCaretPosition;
        _redoCaretPosition = redoCaretPosition;
    }
    #endregion
    #region public
    public override void OnStart()
    {
        foreach (var tuple in _linesActioned)
        {
            GetView().GetDocument().GetLines()[tuple.Item1].Text =
                new string(' ', tuple.Item2) + GetView().GetDocument().GetLines()[tuple.Item1].Text;
            GetView().GetDocument().GetLines()[tuple.Item1].Tokenize();
        }

        // Segments are invalidated only after all lines are changed, so the reflow sees the
        // finished text.
        GetView().GetDocument().InvalidateSegments();
        GetView().ReflowDocument();
        // OnStart ends at the undo caret position and OnEnd at the redo one, both fixed by the
        // constructor.
        GetView().MoveCaret(_undoCaretPosition);
    }

    public override void OnEnd()
    {
        foreach (var tuple in _linesActioned)
        {
            GetView().GetDocument().GetLines()[tuple.Item1].Text =
                StringUtil.RemoveLeft(GetView().GetDocument().GetLines()[tuple.Item1].Text, tuple.Item2);
            GetView().GetDocument().GetLines()[tuple.Item1].Tokenize();
        }

        GetView().GetDocument().InvalidateSegments();
        GetView().ReflowDocument();
        GetView().MoveCaret(_redoCaretPosition);
    }

    #endregion
}
