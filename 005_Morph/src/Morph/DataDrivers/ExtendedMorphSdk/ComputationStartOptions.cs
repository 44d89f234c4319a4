using System;
using System.Collections.Generic;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Queries;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    /// <summary>
    /// Options controlling how a computation is started.
    /// </summary>
    public class ComputationStartOptions
    {
        /// <summary>
        /// Project / link parameters forwarded to the computation (Key, Value pairs).
        /// </summary>
        public KeyValuePair<string, string>[] Parameters { get; set; }

        /// <summary>
        /// Optional query override.
        /// </summary>
        public Query QueryOverride { get; set; }

        /// <summary>
        /// ID of an existing computation that should be replaced.
        /// </summary>
        public string ComputationToReplaceId { get; set; }

        /// <summary>
        /// Returns a fresh instance on each access, so callers changing it never affect one
        /// another.
        /// </summary>
        public static ComputationStartOptions None => new ();

        /// <summary>
        /// Settable only through WithCommandId, so a command id always comes from that fluent call.
        /// </summary>
        public Guid? CatalogCommandId { get; private set; }

        public string UploadContextId { get; set; }

        public string InputDatasetTicket { get; set; }

        public CatalogResultType? AssetResultType { get; set; }

        public bool RetrieveExtendedInfoOnFinish { get; set; }

        /// <summary>
        /// Each instance gets its own random id, including those from None and FromParameters.
        /// Example: "causality-" followed by a new Guid.
        /// </summary>
        public string CausalityId { get; set; } = "causality-" + Guid.NewGuid().ToString();

        /// <summary>
        /// Convenience factory: creates options with nothing but Parameters set.
        /// </summary>
        public static ComputationStartOptions FromParameters(params KeyValuePair<string, string>[] parameters)
        {
            return new ComputationStartOptions { Parameters = parameters };
        }

        /// <summary>
        /// The With and Replace methods change this instance and return it for chaining. They do
        /// not create a copy.
        /// </summary>
        public ComputationStartOptions WithCustomQuery(Query queryOverride)
        {
            QueryOverride = queryOverride;
            return this;
        }

        /// <summary>
        /// This can only switch the flag on. Turning it off needs the property setter.
        /// </summary>
        public ComputationStartOptions RetrieveExtInfoOnFinish()
        {
            RetrieveExtendedInfoOnFinish = true;
            return this;
        }

        public ComputationStartOptions ReplaceComputation(string computationId)
        {
            ComputationToReplaceId = computationId;
            return this;
        }

        public ComputationStartOptions WithCommandId(Guid commandId)
        {
            CatalogCommandId = commandId;
            return this;
        }

        public ComputationStartOptions WithInputDatasetTicket(string inputDatasetTicket)
        {
            InputDatasetTicket = inputDatasetTicket;
            return this;
        }

        public ComputationStartOptions WithAssetResultType(CatalogResultType resultType)
        {
            AssetResultType = resultType;
            return this;
        }
    }
}
