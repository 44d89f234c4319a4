/*
 * Retry policy that never retries: NextRetryIn always returns None and ForbidRetry has nothing to
 * change, so one shared instance serves all callers.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies
{
    public sealed class NoRetryStrategy : IRetryStrategy
    {
        public static readonly NoRetryStrategy Instance = new NoRetryStrategy();
        
        public Microsoft.FSharp.Core.FSharpOption<TimeSpan> NextRetryIn()
        {
            return Microsoft.FSharp.Core.FSharpOption<TimeSpan>.None;
        }

        public void ForbidRetry()
        {
        }
    }
}
