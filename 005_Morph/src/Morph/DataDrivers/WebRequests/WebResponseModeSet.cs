using System;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// What the web request driver does with a reply: Ignore it (only a failing status ends the
    /// step), ReturnAsResult (the body as a column, with the request columns and the status and
    /// header columns when asked), or SaveToFile (the body into Folder, under FileName or, when
    /// that is None, a name taken from the reply).
    /// </summary>
    public abstract class WebResponseModeSet
    {
        private WebResponseModeSet()
        {
        }

        public sealed class Ignore : WebResponseModeSet
        {
        }

        public sealed class ReturnAsResult : WebResponseModeSet
        {
            public ReturnAsResult(bool addRequestColumns, bool addResponseDetailColumns)
            {
                AddRequestColumns = addRequestColumns;
                AddResponseDetailColumns = addResponseDetailColumns;
            }

            public bool AddRequestColumns { get; }

            public bool AddResponseDetailColumns { get; }
        }

        public sealed class SaveToFile : WebResponseModeSet
        {
            public SaveToFile(string folder, FSharpOption<string> fileName)
            {
                Folder = folder ?? throw new ArgumentNullException(nameof(folder));
                FileName = fileName;
            }

            public string Folder { get; }

            public FSharpOption<string> FileName { get; }
        }
    }
}
