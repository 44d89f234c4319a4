using System.Threading.Tasks;
using Morph.Engine.RunSession;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Handles a finished run session's result for one kind of result output and reports the final state.
/// </summary>
public interface IRunSessionResultPublisher
{
    Task PushAsync(RunSessionResultOutput output, RunSessionState runSessionState, RunSessionContext runSessionContext);
}
