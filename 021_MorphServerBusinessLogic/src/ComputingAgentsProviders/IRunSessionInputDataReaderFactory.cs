/*
 * Creates an optional input container builder from an optional input stream link and an optional
 * records set, using F# options.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Engine;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IRunSessionInputDataReaderFactory
{
    FSharpOption<IRunSessionInputContainerBuilder> CreateReader(FSharpOption<InputDataStreamLink> inputDataStream, FSharpOption<RunSessionInputDataRecordsSet> inputRecordsSet);
}
