using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;

namespace Morph.Engine
{
    /// <summary>
    /// Exception that is thrown when an error occured during the execution of an external "call", when the state of the program should \ can
    /// no longer be trusted.
    /// </summary>
    [Serializable]
    public class CallException : Exception
    {
        /// <summary>
        /// Built from the error list on every read of Errors, so each read returns a fresh array
        /// and callers can change it without touching this list.
        /// </summary>
        internal FSharpList<Error> Errs { get; set; }

        /// <summary>
        /// An array of <see cref="Morph.CSContracts.Errors.Error"/> detected by the worker that caused the exception
        /// </summary>
        public Error[] Errors { get { return Errs.ToArray(); } }
    }
}
