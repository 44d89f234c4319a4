/*
 * Bundles everything needed to start a run session into one value object. That includes the model,
 * connectors, type map, client, state provider, certificate validator, optional input reader, mode
 * settings, parameters, uploads, progress providers and a cancellation source. The constructor
 * stores every argument unchanged. The first seven inputs, the link type and the cancellation
 * source can then only be read, while the rest can be reassigned through paired properties or
 * public fields. Equality and hashing compare a few fields here and hand the rest to
 * RunSessionCommandComparer. Cancel forwards to the stored token source, so every holder of that
 * source sees the request.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using DataTypesMap = Morph.CSContracts.Database.DataTypesMap;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine.RunSession;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// Marked serializable, so every field below, including the client and the token source,
    /// belongs to the serialized state unless a field says otherwise.
    /// </summary>
    [Serializable]
    public sealed class CreateRunSessionCommand : IEquatable<CreateRunSessionCommand>, IStructuralEquatable
    {
        /// <summary>
        /// Each internal field backs a get-only property, so code outside the assembly cannot
        /// change these after construction.
        /// </summary>
        internal Model BoundModel;
        internal DataConnectorCollection SharedConnectorSet;
        internal DataTypesMap TypeMap;
        internal EngineClient Client;
        internal MutableStateProviderBase StateProvider;
        internal ISslCertificateValidator CertificateValidator;
        /// <summary>
        /// An F# option where None means no input reader was supplied; it is compared by F# generic
        /// equality in Equals.
        /// </summary>
        internal FSharpOption<IRunSessionInputContainerBuilder> InputDataReader;
        /// <summary>
        /// Public fields like this one can be written directly as well as through the matching
        /// property below; both routes change the same storage.
        /// </summary>
        public ExecutionMode RunExecutionMode;
        internal ServerLinkType LinkType;
        public DatasetCacheMode CacheSetting;
        public RunSessionTimeLimit Limit;
        public RunSessionMode SessionMode;
        public RunSessionExpectedResult ExpectedOutcome;
        public AssignedParameter[] Parameters;
        public UploadRunSessionContext Upload;
        public ProgressProviders Progress;
        /// <summary>
        /// Not copied, so the caller that created the source and this command share it; cancelling
        /// through either one affects both.
        /// </summary>
        internal CancellationTokenSource Cancellation;

        public CreateRunSessionCommand(Model model,
                                       DataConnectorCollection sharedConnectors,
                                       DataTypesMap dataTypesMap,
                                       EngineClient engineClient,
                                       MutableStateProviderBase mutableStateProvider,
                                       ISslCertificateValidator sslCertificateValidator,
                                       FSharpOption<IRunSessionInputContainerBuilder> runSessionInputDataReader,
                                       ExecutionMode executionMode,
                                       ServerLinkType serverLinkType,
                                       DatasetCacheMode datasetCacheMode,
                                       RunSessionTimeLimit timeLimit,
                                       RunSessionMode mode,
                                       RunSessionExpectedResult expectedResult,
                                       AssignedParameter[] assignedParameters,
                                       UploadRunSessionContext uploadedFiles,
                                       ProgressProviders progressProviders,
                                       CancellationTokenSource cancellationTokenSource)
        {
            BoundModel = model;
            SharedConnectorSet = sharedConnectors;
            TypeMap = dataTypesMap;
            Client = engineClient;
            StateProvider = mutableStateProvider;
            CertificateValidator = sslCertificateValidator;
            InputDataReader = runSessionInputDataReader;
            RunExecutionMode = executionMode;
            LinkType = serverLinkType;
            CacheSetting = datasetCacheMode;
            Limit = timeLimit;
            SessionMode = mode;
            ExpectedOutcome = expectedResult;
            Parameters = assignedParameters;
            Upload = uploadedFiles;
            Progress = progressProviders;
            Cancellation = cancellationTokenSource;
        }

        public Model Model { get { return BoundModel; } }

        public DataConnectorCollection SharedConnectors { get { return SharedConnectorSet; } }

        public DataTypesMap DataTypesMap { get { return TypeMap; } }

        public EngineClient EngineClient { get { return Client; } }

        public MutableStateProviderBase MutableStateProvider { get { return StateProvider; } }

        public ISslCertificateValidator SslCertificateValidator { get { return CertificateValidator; } }

        public FSharpOption<IRunSessionInputContainerBuilder> RunSessionInputDataReader { get { return InputDataReader; } }

        public ExecutionMode ExecutionMode
        {
            get { return RunExecutionMode; }
            set { RunExecutionMode = value; }
        }

        public ServerLinkType ServerLinkType { get { return LinkType; } }

        public DatasetCacheMode DatasetCacheMode
        {
            get { return CacheSetting; }
            set { CacheSetting = value; }
        }

        public RunSessionTimeLimit TimeLimit
        {
            get { return Limit; }
            set { Limit = value; }
        }

        public RunSessionMode Mode
        {
            get { return SessionMode; }
            set { SessionMode = value; }
        }

        public RunSessionExpectedResult ExpectedResult
        {
            get { return ExpectedOutcome; }
            set { ExpectedOutcome = value; }
        }

        public AssignedParameter[] AssignedParameters
        {
            get { return Parameters; }
            set { Parameters = value; }
        }

        public UploadRunSessionContext UploadedFiles
        {
            get { return Upload; }
            set { Upload = value; }
        }

        public ProgressProviders ProgressProviders
        {
            get { return Progress; }
            set { Progress = value; }
        }

        public CancellationTokenSource CancellationTokenSource { get { return Cancellation; } }

        public void Cancel()
        {
            // Dereferences the stored source directly, so a command built with no source throws
            // here, and a source that has been disposed throws ObjectDisposedException.
            Cancellation.Cancel();
        }

        public override string ToString()
        {
            // Builds an F# printf format from a looked-up string with this command as its single
            // argument; the printed text depends entirely on the format that lookup returns.
            var format = new PrintfFormat<FSharpFunc<CreateRunSessionCommand, string>, Unit, string, string, CreateRunSessionCommand>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The whole hash comes from the comparer helper with this command and the supplied
            // comparer; no field is hashed here.
            return RunSessionCommandComparer.ComputeCommandHash(comp, this, null);
        }

        public override int GetHashCode()
        {
            // Passes F#'s generic equality comparer, so the parameterless hash follows F#
            // structural rules rather than reference identity.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(CreateRunSessionCommand obj, IEqualityComparer comp)
        {
            // Comparer-based equality checks the model, connector set and type map with the
            // supplied comparer, stopping at the first mismatch. ConnectionSettingsEqual decides
            // everything else.
            if (obj == null)
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, BoundModel, obj.BoundModel))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, SharedConnectorSet, obj.SharedConnectorSet))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, TypeMap, obj.TypeMap))
                return false;
            return RunSessionCommandComparer.ConnectionSettingsEqual(this, obj, comp, null);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // A null argument or an object of another type yields false rather than an exception.
            var other = obj as CreateRunSessionCommand;
            if (other != null)
                return Equals(other, comp);
            return false;
        }

        /// <summary>
        /// Typed equality checks more fields itself than the comparer overload does. It compares
        /// the model, connectors, type map, client, state provider, validator and input reader in
        /// that order, returning false at the first difference, before CommandsEqual compares the
        /// remaining settings.
        /// </summary>
        public bool Equals(CreateRunSessionCommand obj)
        {
            if (obj == null)
                return false;
            // Uses the equivalence-relation form of F# generic equality, under which NaN equals
            // NaN and nulls compare without throwing.
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(BoundModel, obj.BoundModel))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(SharedConnectorSet, obj.SharedConnectorSet))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(TypeMap, obj.TypeMap))
                return false;
            // Equals is called on this command's client, so that client must be non-null; the
            // other command's client may be null and is judged by Client.Equals.
            if (!Client.Equals(obj.Client))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(StateProvider, obj.StateProvider))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CertificateValidator, obj.CertificateValidator))
                return false;
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(InputDataReader, obj.InputDataReader))
                return false;
            return RunSessionCommandComparer.CommandsEqual(this, obj, null);
        }

        public override bool Equals(object obj)
        {
            // Routing through the typed overload keeps Equals(object) and
            // Equals(CreateRunSessionCommand) in agreement for the same pair.
            var other = obj as CreateRunSessionCommand;
            if (other != null)
                return Equals(other);
            return false;
        }
    }
}
