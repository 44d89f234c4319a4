#nullable disable
using System;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// A property of a web request (a header, a url parameter, a body part) resolved once before the requests
    /// are sent: a fixed text, a parameter's value, a formula's cell, or a column of the input dataset read per row.
    /// </summary>
    public abstract class CachedProperty
    {
        private CachedProperty()
        {
        }

        /// <summary>A fixed text.</summary>
        public sealed class Text : CachedProperty
        {
            public Text(string value)
            {
                this.value = value;
            }

            public string value { get; }
        }

        /// <summary>The value of a project parameter, with the parameter's name.</summary>
        public sealed class Parameter : CachedProperty
        {
            public Parameter(string value, string name)
            {
                this.value = value;
                this.name = name;
            }

            public string value { get; }

            public string name { get; }
        }

        /// <summary>The cell a formula gave.</summary>
        public sealed class SingleCell : CachedProperty
        {
            public SingleCell(Cell value)
            {
                this.value = value;
            }

            public Cell value { get; }
        }

        /// <summary>A column of the input dataset, with its format; read row by row.</summary>
        public sealed class Column : CachedProperty
        {
            public Column(Field column, ColumnFormat format)
            {
                this.column = column ?? throw new ArgumentNullException(nameof(column));
                this.format = format;
            }

            public Field column { get; }

            public ColumnFormat format { get; }
        }

        public static CachedProperty NewText(string value) => new Text(value);

        public static CachedProperty NewParameter(string value, string name) => new Parameter(value, name);

        public static CachedProperty NewSingleCell(Cell value) => new SingleCell(value);

        public static CachedProperty NewColumn(Field column, ColumnFormat format) => new Column(column, format);

        /// <summary>A reference to the column of the dataset with that name; a name the dataset lacks is an error.</summary>
        public static CachedProperty BuildColumnRef(Dataset dataset, string columnName)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }
            var field = dataset.FindField(columnName);
            if (field == null)
            {
                throw new Exception($"Column '{columnName}' not found.");
            }
            return new Column(field.Value, field.Value.MetaColumn?.Format ?? ColumnFormat.NoFormat);
        }

        /// <summary>The text of the property for a row (the row matters for a column only).</summary>
        public string GetTextValue(int row)
        {
            switch (this)
            {
                case Text text:
                    return text.value;
                case Parameter parameter:
                    return parameter.value;
                case SingleCell single:
                    return single.value.Content;
                case Column column:
                    return column.column[row].Content;
                default:
                    throw new NotSupportedException(GetType().Name);
            }
        }
    }
}
