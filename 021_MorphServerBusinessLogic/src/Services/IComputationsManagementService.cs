using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ValueObjects;
using Morph.Server.BusinessLogic.Model;
using System.Collections.Generic;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IComputationsManagementService
    {
        Task<Computation> StartTaskAsync(InitiatorContext initiatorContext,
                                                       IServerSpace serverSpace,
                                                       ServerJob job,
                                                       List<JobParameter> jobAlteredParameters);

       bool TryGet(string computationId, out Computation computationMetadata);

       Computation[] AllActiveInSpace(string spaceName, FSharpOption<InitiatorAuthentication.WindowsIdentity> filterByAdUser);

       Task CancelComputationAsync(InitiatorContext initiatorContext,
                                   IServerSpace serverSpace,
                                   string computationId);
    }
}
