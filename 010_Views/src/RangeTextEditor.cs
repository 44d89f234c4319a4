/*
 * Changes lines firstLine to lastLine, inclusive, as a drag operation. OnStart runs each line
 * through RemoveLeft with a count of 4, and OnEnd puts a resource string in front of each line.
 * Both then retokenize, invalidate segments, reflow and place the caret.
 */
using Morph.CSContracts.Util;
internal sealed class RangeTextEditor:DragOperation{private int firstLine;private int lastLine;private int startCaret;private int endCaret;public RangeTextEditor(TextEditorView view,System.Windows.Point start,System.Windows.Point end,int first,int last,int caretOnStart,int caretOnEnd) : base(view,start,end){firstLine=first;lastLine=last;startCaret=caretOnStart;endCaret=caretOnEnd;}
/// <summary>
/// Both indexes must be valid for GetLines; e.g. first 2 and last 4 change three lines.
/// </summary>
public override void OnStart(){for(int i=firstLine;i<=lastLine;i++){GetView().GetDocument().GetLines()[i].Text=StringUtil.RemoveLeft(GetView().GetDocument().GetLines()[i].Text,4);GetView().GetDocument().GetLines()[i].Tokenize();}GetView().GetDocument().InvalidateSegments();GetView().ReflowDocument();GetView().MoveCaret(startCaret);}
public override void OnEnd(){for(int i=firstLine;i<=lastLine;i++){GetView().GetDocument().GetLines()[i].Text=ResourceStrings.ResolveString(548538600)+GetView().GetDocument().GetLines()[i].Text;GetView().GetDocument().GetLines()[i].Tokenize();}GetView().GetDocument().InvalidateSegments();GetView().ReflowDocument();GetView().MoveCaret(endCaret);}}
