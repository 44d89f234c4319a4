using System;
using System.IO;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Data a request hands to a computation as its input stream: the stream, its character set and,
    /// when given, the parameter the data is bound to (F# record shape).
    /// </summary>
    public sealed class ComputationInputData
    {
        public ComputationInputData(Stream stream, FSharpOption<string> charSet, FSharpOption<string> bindToParameter)
        {
            this.Stream = stream;
            this.CharSet = charSet;
            this.BindToParameter = bindToParameter;
        }

        public Stream Stream { get; }
        public FSharpOption<string> CharSet { get; }
        public FSharpOption<string> BindToParameter { get; }
    }
}
