/*
 * Loads a space's configuration as a Ply holding an optional IServerSpace, built from chained F#
 * function objects. ValidateSpaceNameStep rejects blank names, then combines an empty step with
 * ResolveConfigFileStep. ResolveConfigFileStep finds the config file path through
 * SpaceStorageResolver and runs ReadConfigFileStep under tryWith, so any exception there is
 * rethrown by ConfigParseErrorHandler with the path attached. LoadSpaceConfig turns a conversion
 * result into a deserialized space, a thrown exception, or None. The static constructor sets
 * shared static fields on ServerSpace and SpaceConfigurationReader before this class is first
 * used.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;
using Ply;

namespace App.Connectors;

internal static partial class SpaceConfigLoader
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int BrowsableMarker;

    /// <summary>
    /// Runs once, before the first use of SpaceConfigLoader; the fields it writes are statics of
    /// other types, so every later reader of those fields sees these values.
    /// </summary>
    static SpaceConfigLoader()
    {
        ServerSpace._spaceConfigVersion = 6;
        ServerSpace.HashRetryCount = 5;
        ServerSpace.salt1 = Helper.Salt.NewSalt("SALT_PLACEHOLDER");
        // This replaces the 5 assigned two lines above, leaving ServerSpace.HashRetryCount at 6
        // while SpaceConfigurationReader.HashRetryCount is 5.
        ServerSpace.HashRetryCount = 6;
        SpaceConfigurationReader.salt1 = Helper.Salt.NewSalt("SALT_PLACEHOLDER");
        SpaceConfigurationReader.HashRetryCount = 5;
    }

    internal static Ply<FSharpOption<IServerSpace>> LoadSpaceConfig(SpaceConfigurationReader @this, string spaceName, SpaceConversationResult conversionResult)
    {
        // A Fail result rethrows its stored exception, a Processed result deserializes its XML
        // document, and any other case yields None.
        switch (conversionResult)
        {
            case SpaceConversationResult.Fail fail:
                throw fail._ex;
            case SpaceConversationResult.Processed processed:
                var space = @this.XmlDeserialize(spaceName, processed._xdoc);
                return new Ply<FSharpOption<IServerSpace>>(FSharpOption<IServerSpace>.Some(space));
            default:
                return new Ply<FSharpOption<IServerSpace>>(FSharpOption<IServerSpace>.None);
        }
    }

    [Serializable]
    internal sealed class ConfigParseErrorHandler : FSharpFunc<Exception, Ply<FSharpOption<IServerSpace>>>
    {
        public string configFilePath;

        internal ConfigParseErrorHandler(string configFilePath)
        {
            this.configFilePath = configFilePath;
        }

        /// <summary>
        /// Called by tryWith when reading fails; the message becomes "Unable to deserialize space
        /// config file &lt;path&gt;. &lt;original message&gt;", and the original exception is kept
        /// as the inner exception.
        /// </summary>
        public override Ply<FSharpOption<IServerSpace>> Invoke(Exception ex) =>
            throw new Exception(
                $"Unable to deserialize space config file {configFilePath}. {ex.Message}",
                ex
            );
    }

    [Serializable]
    internal sealed partial class ResolveConfigFileStep : FSharpFunc<Unit, Ply<FSharpOption<IServerSpace>>>
    {
        public SpaceConfigurationReader @this;
        public string spaceName;

        public override Ply<FSharpOption<IServerSpace>> Invoke(Unit unitVar)
        {
            // The resolver is built from the reader's storage configuration on each invocation, so
            // the path follows that configuration at call time.
            var spaceStorageResolver = new SpaceStorageResolver(
                @this.spaceStorageConfiguration
            );
            var configFilePath = spaceStorageResolver.GetSpaceConfigFilePath(
                spaceName,
                SpaceBase.SpaceConfigFileName
            );
            return TplPrimitives.tryWith<FSharpOption<IServerSpace>>(
                new ReadConfigFileStep(@this, spaceName, configFilePath),
                new ConfigParseErrorHandler(configFilePath)
            );
        }
    }

    [Serializable]
    internal sealed class ValidateSpaceNameStep : FSharpFunc<Unit, Ply<FSharpOption<IServerSpace>>>
    {
        public SpaceConfigurationReader @this;
        public string spaceName;

        public override Ply<FSharpOption<IServerSpace>> Invoke(Unit unitVar)
        {
            // Null, empty and whitespace-only names all fail here, before any file path is
            // resolved.
            if (string.IsNullOrWhiteSpace(spaceName))
            {
                throw new ArgumentNullException("spaceName");
            }

            // combine runs the zero step first and then invokes ResolveConfigFileStep, whose
            // result becomes the result of the whole chain.
            return TplPrimitives.combine<FSharpOption<IServerSpace>>(
                TplPrimitives.zero,
                new ResolveConfigFileStep(@this, spaceName)
            );
        }
    }
}
