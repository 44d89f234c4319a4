using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// A routed request split for its workflow (an F# union): MissedData when a required header or
    /// query parameter is missing, else the input records, the bound parameters and the parameter
    /// that takes the body.
    /// </summary>
    public abstract class DecomposedHttpRequest
    {
        internal DecomposedHttpRequest()
        {
        }

        public static DecomposedHttpRequest NewMissedData(string message) => new MissedData(message);

        public static DecomposedHttpRequest NewSuccessful(RunSessionInputDataRecord[] runSessionInputRecords,
            ApiHandlerBoundParametersCollection parameters, FSharpOption<string> requestBodyParameterName) =>
            new Successful(runSessionInputRecords, parameters, requestBodyParameterName);

        public sealed class MissedData : DecomposedHttpRequest
        {
            internal MissedData(string message)
            {
                this.Message = message;
            }

            public string Message { get; }
        }

        public sealed class Successful : DecomposedHttpRequest
        {
            internal Successful(RunSessionInputDataRecord[] runSessionInputRecords, ApiHandlerBoundParametersCollection parameters,
                FSharpOption<string> requestBodyParameterName)
            {
                this.RunSessionInputRecords = runSessionInputRecords ?? throw new ArgumentNullException(nameof(runSessionInputRecords));
                this.Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
                this.RequestBodyParameterName = requestBodyParameterName;
            }

            public RunSessionInputDataRecord[] RunSessionInputRecords { get; }

            public ApiHandlerBoundParametersCollection Parameters { get; }

            public FSharpOption<string> RequestBodyParameterName { get; }
        }
    }
}
