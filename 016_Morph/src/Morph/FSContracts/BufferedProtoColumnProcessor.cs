using System;
using System.Globalization;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Decides what cell a raw text value added through <see cref="BufferedProtoColumn.AddCustom"/> becomes.
    /// The default processor keeps the text as it is (null gives Nothing); the parse-text processor reads numbers
    /// written with the given culture and decimal separator and keeps everything else as text (null or empty gives
    /// Nothing).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class BufferedProtoColumnProcessor
    {
        public static BufferedProtoColumnProcessor CreateDefaultProcessor() => new TextProcessor();

        public static BufferedProtoColumnProcessor CreateParseTextProcessor(CultureInfo culture, char decimalSeparator) =>
            new ParseTextProcessor(culture, decimalSeparator);

        public abstract void AddCustom(ProtoColumn column, string value);

        private sealed class TextProcessor : BufferedProtoColumnProcessor
        {
            public override void AddCustom(ProtoColumn column, string value) => column.Add(value);
        }

        private sealed class ParseTextProcessor : BufferedProtoColumnProcessor
        {
            private readonly CultureInfo culture;
            private readonly char decimalSeparator;

            public ParseTextProcessor(CultureInfo culture, char decimalSeparator)
            {
                this.culture = culture ?? CultureInfo.InvariantCulture;
                this.decimalSeparator = decimalSeparator;
            }

            public override void AddCustom(ProtoColumn column, string value) => column.AddParse(value, culture, decimalSeparator);
        }
    }
}
