using System.Globalization;
using System.Text;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static partial class FunctionsText
    {
        /// <summary>The text in reverse order of its characters (a surrogate pair or combined character stays whole).</summary>
        public static Cell funMirror(Cell text)
        {
            var source = Shared.CellText(text);
            var elements = StringInfo.GetTextElementEnumerator(source);
            var parts = new System.Collections.Generic.List<string>();
            while (elements.MoveNext()) parts.Add(elements.GetTextElement());
            parts.Reverse();
            return Cell.NewText(string.Concat(parts));
        }
    }
}
