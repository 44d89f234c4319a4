using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// What the views keep about a column beside its cells: the name it was read under, its
    /// display width, number or date format (and where that format came from) and a note.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class MetaColumn
    {
        /// <summary>Width of a column whose width nobody set: the grids take Width as the column's pixel width as it
        /// is, so it is their default column width (DataGridColumn.DefaultWidth, 80).</summary>
        public const int DEFAULT_WIDTH = 80;

        public MetaColumn(string originalName)
            : this(originalName, ColumnFormat.NoFormat)
        {
        }

        public MetaColumn(string originalName, ColumnFormat formatHint)
        {
            OriginalName = originalName;
            Format = formatHint;
            FormatOrigin = FormatOrigin.Autodetected;
            Width = DEFAULT_WIDTH;
        }

        public string OriginalName { get; set; }

        public int Width { get; set; }

        public ColumnFormat Format { get; set; }

        public FormatOrigin FormatOrigin { get; set; }

        public string Note { get; set; } = string.Empty;

        /// <summary>The colour scale of the column's background, None when it has none.</summary>
        public FSharpOption<ColorGradient> BackgroundColor { get; set; }

        /// <summary>A copy with every setting.</summary>
        public MetaColumn Clone() => (MetaColumn)MemberwiseClone();

        /// <summary>A copy that carries newName as its original name.</summary>
        public MetaColumn Rename(string newName)
        {
            var copy = Clone();
            copy.OriginalName = newName;
            return copy;
        }
    }
}
