/*
 * Creates the input container builder for a run session, but only when an input data stream or an
 * input record set is present; with neither it returns None.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    using Microsoft.FSharp.Core;
    using Morph.FSContracts;
    using Morph.Engine;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

    public class RunSessionInputDataReaderFactory : IRunSessionInputDataReaderFactory
    {
        private readonly IRunSessionInputDataRetrieveService _runSessionInputDataRetrieveService;

        public RunSessionInputDataReaderFactory(
            IRunSessionInputDataRetrieveService runSessionInputDataRetrieveService) 
        {
            _runSessionInputDataRetrieveService = runSessionInputDataRetrieveService;
        }

        /// <summary>
        /// Either option alone is enough; both are passed on unchanged, so the builder receives
        /// whichever of the two is None.
        /// </summary>
        public FSharpOption<IRunSessionInputContainerBuilder> CreateReader(
               FSharpOption<InputDataStreamLink> inputDataStream, FSharpOption<RunSessionInputDataRecordsSet> inputRecordsSet)
        {
            if (OptionExt.IsNone(inputDataStream) && OptionExt.IsNone(inputRecordsSet))
            {
                return FSharpOption<IRunSessionInputContainerBuilder>.None; 
            }

            // The builder is wrapped into Some by FSharpOption's implicit conversion from its
            // value type.
            return new RunSessionInputContainerBuilder(
                _runSessionInputDataRetrieveService,
                inputDataStream,
                inputRecordsSet
            );
        }
    }
}
