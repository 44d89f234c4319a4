using System;
using System.Net;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using DataTypesMap = Morph.CSContracts.Database.DataTypesMap;
using Morph.CSContracts.Network;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.Engine.RunSession;

namespace Morph.Engine
{
    /// <summary>
    /// The settings a run session hands to every action it runs: the shared connectors, the data
    /// types map, the client that hosts the engine, uploaded files, certificate validation and the
    /// input data reader, with the run's mode, server link, cache setting and time limit. Cookies
    /// and file-transfer sessions are kept for the length of the run, and a resource locked by an
    /// exclusive-access action is remembered until it is released.
    /// </summary>
    [Serializable]
    public sealed partial class RunSessionConfig
    {
        internal DataConnectorCollection SharedConnectorSetValue;
        internal DataTypesMap TypeMapValue;
        internal EngineClient ClientValue;
        internal UploadRunSessionContext UploadValue;
        internal ISslCertificateValidator CertificateValidatorValue;
        internal FSharpOption<IRunSessionInputContainerBuilder> InputDataReaderValue;
        internal CookieContainer CookieContainerValue;
        internal IFileSessionPool FileSessionPoolValue;

        public RunSessionConfig(DataConnectorCollection sharedConnectors, DataTypesMap dataTypesMap, EngineClient client, UploadRunSessionContext upload, ISslCertificateValidator certificateValidator, FSharpOption<IRunSessionInputContainerBuilder> inputDataReader)
        {
            SharedConnectorSetValue = sharedConnectors;
            TypeMapValue = dataTypesMap;
            ClientValue = client;
            UploadValue = upload;
            CertificateValidatorValue = certificateValidator;
            InputDataReaderValue = inputDataReader;
            CookieContainerValue = new CookieContainer();
            FileSessionPoolValue = new InMemorySessionPool();
            OldLockedResource = FSharpOption<LockedResource>.None;
        }

        /// <summary>Gets the connectors shared by every project of the run.</summary>
        public DataConnectorCollection SharedConnectorSet => SharedConnectorSetValue;

        /// <summary>Gets the map of database data types.</summary>
        public DataTypesMap TypeMap => TypeMapValue;

        /// <summary>Gets the client that hosts the engine (desktop, launcher, command line or server).</summary>
        public EngineClient Client => ClientValue;

        /// <summary>Gets the files uploaded for the run.</summary>
        public UploadRunSessionContext Upload => UploadValue;

        /// <summary>Gets the validator of server certificates for outgoing connections.</summary>
        public ISslCertificateValidator CertificateValidator => CertificateValidatorValue;

        /// <summary>Gets the builder of the run's input container, when the run has one.</summary>
        public FSharpOption<IRunSessionInputContainerBuilder> InputDataReader => InputDataReaderValue;

        /// <summary>Gets the cookies kept between the web requests of one run.</summary>
        public CookieContainer CookieContainer => CookieContainerValue;

        /// <summary>Gets the file-transfer sessions kept open between the actions of one run.</summary>
        public IFileSessionPool FileSessionPool => FileSessionPoolValue;

        public ExecutionMode ExecutionMode { get; set; }

        public ServerLinkType LinkType { get; set; }

        public DatasetCacheMode CacheSetting { get; set; }

        public RunSessionTimeLimit TimeLimit { get; set; }

        /// <summary>
        /// The resource an exclusive-access action of this run holds, None (null) when none is held.
        /// </summary>
        public FSharpOption<LockedResource> OldLockedResource { get; set; }
    }
}
