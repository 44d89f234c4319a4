using Morph.Server.BusinessLogic.Interfaces;
using System;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services;

public interface IJobDocumentationService
{
    Task<JobDocumentation> GenerateDocumentationAsync(IServerSpace serverSpace, ServerJob job);
}
