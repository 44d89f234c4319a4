using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.FSLogic.IdentityManagement.Executors
{
    /// <summary>
    /// Records sign-in outcomes, applies lock thresholds and publishes the resulting events.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class IdPSignInRegistrationService : IIdPSignInRegistrationService
    {
        /// <summary>
        /// Source of per-account lock thresholds and whether they apply.
        /// </summary>
        internal ILockThresholdsProvider lockThresholdsProvider;
        /// <summary>
        /// Publishes sign-in events such as lockouts.
        /// </summary>
        internal IEventBusPipe<IdPSignInRegistrationService> eventBusPipe;
        /// <summary>
        /// Store where attempts and account state are kept.
        /// </summary>
        internal IIdentityManagementDbContext dbContext;
    }
}
