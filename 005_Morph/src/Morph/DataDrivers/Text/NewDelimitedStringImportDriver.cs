/*
 * Passes a delimited string held in memory to the shared delimited import logic in the base class.
 * This class supplies only the reader and a size estimate.
 */
using System.Threading;
using Morph.DataDrivers.Common;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;

namespace Morph.DataDrivers.Text
{
    public sealed class NewDelimitedStringImportDriver : NewDelimitedTextImportDriverBase
    {
        private readonly string _delimitedString;

        public NewDelimitedStringImportDriver(string delimitedString, DelimitedTextImportDriverOptions options, CancellationToken cancellationToken)
        {
            _delimitedString = delimitedString;
            Options = options;
            CancellationToken = cancellationToken;
        }

        public string SourceString
        {
            get { return _delimitedString; }
        }

        protected override TextSpanReader CreateTextReader()
        {
            return TextSpanReader.CreateFromString(SourceString);
        }

        /// <summary>
        /// Size is counted as UTF-16 characters in memory at two bytes each, so a 10-character
        /// string reports 20.
        /// </summary>
        public override long GetSourceSizeInBytes()
        { 
            return SourceString.Length * sizeof(char);
        }
    }
}
