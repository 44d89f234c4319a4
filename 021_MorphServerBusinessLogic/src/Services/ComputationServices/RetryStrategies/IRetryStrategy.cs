using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies
{
    /// <summary>
    /// Contract of a retry strategy.
    /// </summary>
    public interface IRetryStrategy
    {
        /// <summary>
        /// Calculate the next retry delayed for how long time
        /// </summary>
        FSharpOption<TimeSpan> NextRetryIn();

        /// <summary>
        /// Forbid next retry
        /// </summary>
        void ForbidRetry();
    }
}
