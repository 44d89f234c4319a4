using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// F# results seen from C#: run one of two actions, on the value or on the error.
    /// </summary>
    public static class ResultExt
    {
        public static void EitherUnit<T, TError>(this FSharpResult<T, TError> result, Action<T> ok, Action<TError> error)
        {
            if (result.IsOk)
            {
                ok(result.ResultValue);
            }
            else
            {
                error(result.ErrorValue);
            }
        }
    }
}
