using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Unwraps an F# result whose error is an exception: the value of Ok, else the error thrown.
    /// </summary>
    public static class FSharpResultExtensions
    {
        public static T GetOrThrow<T>(this FSharpResult<T, Exception> result)
        {
            return result.IsOk ? result.ResultValue : throw result.ErrorValue;
        }
    }
}
