using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    public static partial class Result
    {
        /// <summary>Runs the function and awaits its task: Ok with the value, or Error with what it threw.</summary>
        public static async Task<FSharpResult<T, Exception>> ofThrowingFuncAsync<T>(FSharpFunc<Unit, Task<T>> func)
        {
            try
            {
                return FSharpResult<T, Exception>.NewOk(await func.Invoke(null));
            }
            catch (Exception ex)
            {
                return FSharpResult<T, Exception>.NewError(ex);
            }
        }

        /// <summary>Runs the action and awaits its task: Ok (), or Error with what it threw.</summary>
        public static async Task<FSharpResult<Unit, Exception>> ofThrowingActionAsync(FSharpFunc<Unit, Task> action)
        {
            try
            {
                await action.Invoke(null);
                return FSharpResult<Unit, Exception>.NewOk(null);
            }
            catch (Exception ex)
            {
                return FSharpResult<Unit, Exception>.NewError(ex);
            }
        }
    }
}
