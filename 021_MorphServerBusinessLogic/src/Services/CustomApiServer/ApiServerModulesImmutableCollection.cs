/*
 * Holds loaded API server modules and finds the one that should serve a given base URL path. The
 * lookup runs over the inherited dictionary and keeps only modules that report themselves
 * runnable.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerModulesImmutableCollection : ImmutableDictionaryCollection<ApiServerModule, ApiServerModulesImmutableCollection>
    {
        public bool TryFindRunnableModule(string webApiUrl, out ApiServerModule apiServerModule)
        {
            var modules = _dictBySpaceNameNormalized
                .Where(x => 
                    x.Value.IsRunnable()
                    && string.Equals(x.Value.Environment.Settings.BaseUrlPath, webApiUrl, StringComparison.InvariantCultureIgnoreCase))
                .ToArray();
            
            // A match counts only when it is unique. Zero matches, or two runnable modules with
            // the same base path (compared case-insensitively, so "Sales" equals "sales"), both
            // give false and a null module.
            if (modules.Length == 1)
            {
                apiServerModule = modules[0].Value;
                return true;
            }

            apiServerModule = null;
            return false;
        }
        
        public ApiServerModulesImmutableCollection(List<ApiServerModule> modules) : base(modules)
        {
        }
        
        public ApiServerModulesImmutableCollection()
        {
        }
        
        protected override ApiServerModulesImmutableCollection New(List<ApiServerModule> elements) => new ApiServerModulesImmutableCollection(elements);
    }
}
