using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Runs the server's start and stop stages.
/// </summary>
public interface IServerShutdownService
{
    void Init();
    void StopServer();
}
