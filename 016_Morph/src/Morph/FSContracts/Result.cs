using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>Functions over results: collecting many into one, and turning an Error into a failure.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Result
    {
        /// <summary>Ok with every Ok value in order, or the first Error; the sequence is not read past it.</summary>
        public static FSharpResult<T[], E> oksOrFirstErrorSeq<T, E>(IEnumerable<FSharpResult<T, E>> results)
        {
            var oks = new List<T>();
            foreach (FSharpResult<T, E> result in results)
            {
                if (result.IsError)
                {
                    return FSharpResult<T[], E>.NewError(result.ErrorValue);
                }
                oks.Add(result.ResultValue);
            }
            return FSharpResult<T[], E>.NewOk(oks.ToArray());
        }

        /// <summary>Ok with every Ok value in order, or the first Error of the array.</summary>
        public static FSharpResult<T[], E> oksOrFirstError<T, E>(FSharpResult<T, E>[] results) => oksOrFirstErrorSeq(results);

        /// <summary>The Ok value; an Error fails with the message made from it.</summary>
        public static T failError<E, T>(FSharpFunc<E, string> errorMessage, FSharpResult<T, E> result)
        {
            if (result.IsError)
            {
                throw new Exception(errorMessage.Invoke(result.ErrorValue));
            }
            return result.ResultValue;
        }

        /// <summary>Maps the Ok value of the awaited result; an Error passes unchanged.</summary>
        public static async Task<FSharpResult<U, E>> mapAsync<T, U, E>(FSharpFunc<T, U> mapping, Task<FSharpResult<T, E>> source)
        {
            FSharpResult<T, E> result = await source.ConfigureAwait(false);
            return result.IsOk
                ? FSharpResult<U, E>.NewOk(mapping.Invoke(result.ResultValue))
                : FSharpResult<U, E>.NewError(result.ErrorValue);
        }
    }

    /// <summary>Functions over tasks of results.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TaskResult
    {
        /// <summary>
        /// Awaits the tasks one after the other: Ok with every Ok value in order, or the first Error;
        /// the sequence is not read past it.
        /// </summary>
        public static async Task<FSharpResult<T[], E>> oksOrFirstErrorSeq<T, E>(IEnumerable<Task<FSharpResult<T, E>>> results)
        {
            var oks = new List<T>();
            foreach (Task<FSharpResult<T, E>> task in results)
            {
                FSharpResult<T, E> result = await task.ConfigureAwait(false);
                if (result.IsError)
                {
                    return FSharpResult<T[], E>.NewError(result.ErrorValue);
                }
                oks.Add(result.ResultValue);
            }
            return FSharpResult<T[], E>.NewOk(oks.ToArray());
        }
    }
}
