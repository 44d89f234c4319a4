using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    public static partial class Helper
    {
        /// <summary>
        /// The result computation expression: each Bind goes on with the Ok value and stops at the
        /// first Error, which becomes the result of the whole expression.
        /// </summary>
        public static ResultBuilder result { get; } = new ResultBuilder();

        /// <summary>The option computation expression (see <see cref="MaybeBuilder"/>).</summary>
        public static MaybeBuilder maybe { get; } = new MaybeBuilder();

        /// <summary>The task-of-result computation expression (see <see cref="TaskResultBuilder"/>).</summary>
        public static TaskResultBuilder taskResult { get; } = new TaskResultBuilder();

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public sealed class ResultBuilder
        {
            public FSharpResult<U, E> Bind<T, E, U>(FSharpResult<T, E> source, FSharpFunc<T, FSharpResult<U, E>> binder)
            {
                return source.IsOk
                    ? binder.Invoke(source.ResultValue)
                    : FSharpResult<U, E>.NewError(source.ErrorValue);
            }
        }

        /// <summary>The option computation expression: Bind goes on with Some and stops at None.</summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public sealed class MaybeBuilder
        {
            public FSharpOption<U> Bind<T, U>(FSharpOption<T> source, FSharpFunc<T, FSharpOption<U>> binder)
            {
                return source == null ? null : binder.Invoke(source.Value);
            }
        }

        /// <summary>
        /// The task-of-result computation expression: Bind waits for the source (a task or a result
        /// at hand), goes on with the Ok value and stops at the first Error.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public sealed class TaskResultBuilder
        {
            public async Task<FSharpResult<U, E>> Bind<T, E, U>(Task<FSharpResult<T, E>> source, FSharpFunc<T, Task<FSharpResult<U, E>>> binder)
            {
                FSharpResult<T, E> value = await source.ConfigureAwait(false);
                return value.IsOk
                    ? await binder.Invoke(value.ResultValue).ConfigureAwait(false)
                    : FSharpResult<U, E>.NewError(value.ErrorValue);
            }

            public Task<FSharpResult<U, E>> Bind<T, E, U>(FSharpResult<T, E> source, FSharpFunc<T, Task<FSharpResult<U, E>>> binder)
            {
                return source.IsOk
                    ? binder.Invoke(source.ResultValue)
                    : Task.FromResult(FSharpResult<U, E>.NewError(source.ErrorValue));
            }
        }
    }
}
