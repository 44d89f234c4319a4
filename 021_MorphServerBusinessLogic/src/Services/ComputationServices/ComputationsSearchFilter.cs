using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using System.Collections.Concurrent;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// A mutable filter built by chaining; every criterion starts as None, meaning "no
    /// restriction", and each With method sets one criterion and returns the same instance.
    /// </summary>
    public sealed class ComputationsSearchFilter
    {
        public FSharpOption<string> SpaceNameNormalized { get; private set; } = FSharpOption<string>.None;

        public FSharpOption<RunSessionSourceType> RunSessionSource { get; private set; } = FSharpOption<RunSessionSourceType>.None;

        public FSharpOption<UserId> UserId { get; private set; } = FSharpOption<UserId>.None;

        public FSharpOption<ComputationType> ComputationType { get; private set; } = FSharpOption<ComputationType>.None;

        public FSharpOption<bool> IsRunning { get; private set; } = FSharpOption<bool>.None;

        public FSharpOption<string> ContinuationToken { get; private set; } = FSharpOption<string>.None;

        public FSharpOption<int> Limit { get; private set; } = FSharpOption<int>.None;

        public FSharpOption<string> ResultId { get; private set; } = FSharpOption<string>.None;

        /// <summary>
        /// Only includes the computations that started in such spaces
        /// </summary>
        public ComputationsSearchFilter WithSpaceName(string spaceName)
        {
            // A null or empty space name leaves the filter unchanged, so an earlier value stays in
            // place rather than being cleared.
            if (!string.IsNullOrEmpty(spaceName))
            {
                // Stored normalized so it compares equal to space names normalized the same way
                // elsewhere.
                this.SpaceNameNormalized = FSharpOption<string>.Some(SpaceBaseHelper.NormalizeName(spaceName));
            }
            return this;
        }

        public ComputationsSearchFilter WithResultId(string resultId)
        {
            // Null or empty is ignored, leaving any previous ResultId in place.
            if (!string.IsNullOrEmpty(resultId))
            {
                this.ResultId = FSharpOption<string>.Some(resultId);
            }
            return this;
        }


        /// <summary>
        /// Only includes the computations of the provided type
        /// </summary>
        public ComputationsSearchFilter WithComputationType(ComputationType computationType)
        {
            this.ComputationType = FSharpOption<ComputationType>.Some(computationType);
            return this;
        }

        /// <summary>
        /// Only includes the computations created from the specified origin
        /// </summary>
        public ComputationsSearchFilter WithRunSessionSource(RunSessionSourceType runSessionSource)
        {
            this.RunSessionSource = FSharpOption<RunSessionSourceType>.Some(runSessionSource);
            return this;
        }

        /// <summary>
        /// Only includes the computations that with specific custom user identities specified in filters
        /// </summary>
        public ComputationsSearchFilter WithUserId(UserId userId)
        {
            this.UserId = FSharpOption<UserId>.Some(userId);
            return this;
        }

        /// <summary>
        /// Only includes the computations that are running or finished
        /// </summary>
        public ComputationsSearchFilter WithIsRunning(bool value)
        {
            this.IsRunning = new FSharpOption<bool>(value);
            return this;
        }

        /// <summary>
        /// Continues query context from a previous token
        /// </summary>
        public ComputationsSearchFilter WithContinuationToken(string continuationToken)
        {
            // Unlike the other setters, this one overwrites: a null or empty token resets the
            // value to None.
            this.ContinuationToken = continuationToken.SomeIfNotNullOrEmptyString();
            return this;
        }

        public ComputationsSearchFilter WithLimit(int limit)
        {
            // The value is stored as given; zero or negative limits are not rejected here.
            this.Limit = FSharpOption<int>.Some(limit);
            return this;
        }
    }
}
