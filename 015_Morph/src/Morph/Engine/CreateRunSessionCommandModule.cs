using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using DataTypesMap = Morph.CSContracts.Database.DataTypesMap;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine.RunSession;

namespace Morph.Engine
{
    /// <summary>
    /// Functions over <see cref="CreateRunSessionCommand"/>.
    /// </summary>
    public static class CreateRunSessionCommandModule
    {
        /// <summary>
        /// A command that runs the whole model once: normal execution, only the last dataset kept,
        /// no time limit, no expected result, no assigned parameters or uploaded files, no progress
        /// reporting and a new cancellation source. Callers change the settable parts afterwards.
        /// </summary>
        public static CreateRunSessionCommand createDefault(Model model,
                                                            DataConnectorCollection connectors,
                                                            DataTypesMap dataTypesMap,
                                                            EngineClient engineClient,
                                                            ServerLinkType dlogLink,
                                                            MutableStateProviderBase mutableStateProvider,
                                                            ISslCertificateValidator sslCertificateValidator,
                                                            FSharpOption<IRunSessionInputContainerBuilder> inputDataReader)
        {
            return new CreateRunSessionCommand(model,
                                               connectors,
                                               dataTypesMap,
                                               engineClient,
                                               mutableStateProvider,
                                               sslCertificateValidator,
                                               inputDataReader,
                                               ExecutionMode.Normal,
                                               dlogLink,
                                               DatasetCacheMode.OnlyLast,
                                               RunSessionTimeLimit.NoLimit,
                                               RunSessionMode.Full,
                                               RunSessionExpectedResult.NoResult,
                                               Array.Empty<AssignedParameter>(),
                                               UploadRunSessionContext.Empty,
                                               new ProgressProviders(null, null, null, null, null),
                                               new CancellationTokenSource());
        }
    }
}
