using System.IO;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// Holds a run's input data under a token until the agent fetches it by that token.
    /// </summary>
    public interface IRunSessionInputDataStorage
    {
        DisposableContainer<FSharpOption<InputDataStreamLink>> Link(ComputationInputData computationInputData);
        Stream Retrieve(string inputDataToken);
    }
}
