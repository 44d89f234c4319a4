/*
 * Parses clipboard text into a Dataset in a single call, feeding the whole string through a
 * delimited text parser into a dataset builder.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public static class NewClipboardTextImportDriver
    {
        public static Dataset ParseDataset(string s, bool noColumnHeaders, TextSeparator textSeparator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator)
        {
            // Null or empty text returns the shared empty dataset without building anything.
            if (string.IsNullOrEmpty(s))
            {
                return DatasetModule.empty;
            }
            var separatorChars = textSeparator.ToChars();
            // The capacity hint is twice the text length, for example 2000 for 1000 characters.
            var estimatedMaximumCapacity = s.Length << 1;
            using (var valueConsumer = new DelimitedDatasetBuilder(noColumnHeaders, estimatedMaximumCapacity, decimalSeparator, thousandSeparator))
            {
                var parser = new BufferedDelimitedTextParser(valueConsumer, separatorChars, false);
                using (var deserializer = new DelimitedTextReader(TextSpanReader.CreateFromString(s), parser))
                {
                    // Chunks are parsed until the reader reports the end. The builder is read only
                    // after the reader is disposed, while still inside the builder's scope.
                    while (!deserializer.IsAtEnd())
                    {
                        deserializer.ParseChunk();
                    }
                }
                return valueConsumer.Build();
            }
        }
    }
}
