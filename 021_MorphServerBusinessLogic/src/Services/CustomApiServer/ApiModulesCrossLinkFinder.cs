/*
 * Finds, for each API server module, the other spaces that share its endpoints directory or its
 * base URL path. Two helpers each build a map from a space name to the other space names in its
 * group. Only groups with more than one module are kept. FindCrossLinks then reads both maps for
 * every module and returns one cross-link record per space name, with empty arrays where there is
 * no clash.
 */
using Morph.FSContracts;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiModulesCrossLinkFinder : IApiModulesCrossLinkFinder
    {
        /// <summary>
        /// Groups by the EndpointsLocationPath value exactly as it is, with no normalization.
        /// Example: spaces A and B share path P and C has its own path, so the map is A→[B], B→[A],
        /// and C is left out.
        /// </summary>
        private Dictionary<string, string[]> GroupBySameEnvironmentPath(ApiServerModule[] modules)
        {
            var groupedDuplicatedEnvLocationPathSpaceNames = modules
                    .GroupBy(e => e.Environment.EndpointsLocationPath, e => e.SpaceName)
                    .Where(g => g.Count() > 1);

            var res = new Dictionary<string, string[]>();
            foreach (var group in groupedDuplicatedEnvLocationPathSpaceNames)
            {
                foreach (var spaceName in group)
                {
                    // Only fires when the same space name appears twice among the grouped modules.
                    // The name is then listed twice in one group.
                    if (res.TryGetValue(spaceName, out var _))
                    {
                        throw new Exception($"Wrong same EndpointsLocationPath  grouping, '{spaceName}' already assigned");
                    }

                    // Leaves out every entry equal to this space name, so a space never lists
                    // itself.
                    res[spaceName] = group.Where(x => !x.Equals(spaceName)).ToArray();
                }
            }

            return res;
        }

        private Dictionary<string, string[]> GroupByNormalizedRoute(ApiServerModule[] modules)
        {
            // The base path is trimmed and lower-cased, so " /Api" and "/api" count as the same
            // route and link their spaces.
            var groupedDuplicatedEnvLocationPathSpaceNames = modules
                .GroupBy(e => e.Environment.Settings.BaseUrlPath.Trim().ToLowerInvariant(), e => e.SpaceName)
                .Where(g => g.Count() > 1);

            var res = new Dictionary<string, string[]>();
            foreach (var group in groupedDuplicatedEnvLocationPathSpaceNames)
            {
                foreach (var spaceName in group)
                {
                    if (res.TryGetValue(spaceName, out var _))
                    {
                        throw new Exception($"Wrong GroupByNormalizedRoute  grouping, '{spaceName}' already assigned");
                    }

                    res[spaceName] = group.Where(x => !x.Equals(spaceName)).ToArray();
                }
            }

            return res;
        }

        public Dictionary<string, ApiServerEnvironmentCrossLinks> FindCrossLinks(ApiServerModule[] modules)
        {            
            Dictionary<string, string[]> sameEnvLocationPathModuleGroups = GroupBySameEnvironmentPath(modules);
            Dictionary<string, string[]> sameRouteModuleGroups = GroupByNormalizedRoute(modules);

            // ToDictionary throws ArgumentException if two modules have the same SpaceName.
            var moduleBySpaceNames = modules.ToDictionary(x => x.SpaceName, x => x);

            var spaceNamesLinks = new Dictionary<string, ApiServerEnvironmentCrossLinks>();
            foreach (var module in modules)
            {
                // A module that is not in a clashing group gets an empty array instead of a
                // missing entry.
                string[] moduleLocationPathSpaceNames = sameEnvLocationPathModuleGroups.TryGetValueOption(module.SpaceName).DefaultValue(Array.Empty<string>()).ToArray();
                string[] moduleSameRouteSpaceNames = sameRouteModuleGroups.TryGetValueOption(module.SpaceName).DefaultValue(Array.Empty<string>()).ToArray();

                var links = new ApiServerEnvironmentCrossLinks(module.SpaceName, moduleLocationPathSpaceNames, moduleSameRouteSpaceNames);
                // The result is keyed by space name, with one entry for every module passed in.
                spaceNamesLinks[links.SpaceName] = links;
            }                    

            return spaceNamesLinks;
        }
    }
}
