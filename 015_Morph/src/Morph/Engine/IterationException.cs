/*
 * An exception that carries a list of errors; the Errors property copies the internal F# list into
 * a new array on each read.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;

namespace Morph.Engine
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class IterationException : Exception
    {
        internal FSharpList<Error> errors;

        public Error[] Errors
        {
            get
            {
                return ListModule.ToArray(errors);
            }
        }
    }
}
