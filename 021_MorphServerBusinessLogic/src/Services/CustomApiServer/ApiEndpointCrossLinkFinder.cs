/*
 * Computes, for every compiled API endpoint model, which other endpoints are linked to it in two
 * ways: they share the same normalized project path, or they claim a normalized HTTP method and
 * route pair that more than one enabled endpoint uses. Each grouping produces a map from an
 * endpoint ID to its partner IDs. FindCrossLinks combines both maps and turns the partner IDs into
 * definitions, giving one cross-link record per endpoint.
 */
using Morph.FSContracts;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Contains logic for Api endpoints 'endpoints cross linking'
    /// </summary>
    public class ApiEndpointCrossLinkFinder : IApiEndpointCrossLinkFinder
    {
        /// <summary>
        /// Maps each endpoint whose normalized project path is shared to the IDs of the other
        /// endpoints on that path; for example, A and B both on path p give A→[B] and B→[A].
        /// </summary>
        private Dictionary<ApiEndpointId, ApiEndpointId[]> GroupBySameProject(ApiEndpointCompiledModel[] compiledModels)
        {
            // Models with no project path, and groups with a single member, are dropped here, so
            // such endpoints get no entry rather than an empty array.
            var grouping = compiledModels.Where(e => e.FullProjectPathNormalized.IsSome())
                .GroupBy(e => e.FullProjectPathNormalized.Value, e => e.Configuration.Definition.EndpointId)
                .Where(g => g.Count() > 1);

            var hash = new Dictionary<ApiEndpointId, ApiEndpointId[]>();
            foreach (var gr in grouping)
            {
                foreach (var endpointId in gr)
                {
                    // Finding the ID already present means the same endpoint ID appeared twice, in
                    // another group or earlier in this one, and that is treated as an error.
                    if (hash.TryGetValue(endpointId, out _))
                        throw new System.Exception($"Wrong same project grouping, {endpointId} already assigned");

                    hash[endpointId] = gr.Where(x => !x.Equals(endpointId)).ToArray();
                }
            }

            return hash;
        }

        /// <summary>
        /// Maps each endpoint to the other endpoints that share any colliding method/route pair
        /// with it, merged across all of its colliding pairs.
        /// </summary>
        private Dictionary<ApiEndpointId, ApiEndpointId[]> GroupByNormalizedUniqHTTPMethodAndRoute(ApiEndpointCompiledModel[] compiledModels)
        {
            // get method/route pairs used more than once by enabled endpoints
            var collsWithMatches = compiledModels.Where(x => x.Configuration.Switch.IsEnabled)
                .SelectMany(x => x.ApiMethodHandlers.Select(y => y.NormalizedUniqHttpMethodAndRoute))
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key)
                .ToArray();

            // assign endpoint ID to method/route pair
            var dict = new List<KeyValuePair<ApiEndpointId, string>>();
            foreach (var cm in collsWithMatches)
            {
                // Collisions are counted only over enabled endpoints' handlers, but this
                // membership test runs over every model's known pairs.
                foreach (var model in compiledModels)
                {
                    // An endpoint is recorded under every colliding pair it matches.
                    if (model.KnownNormalizedUniqHttpMethodAndRoute.Contains(cm))
                        dict.Add(new KeyValuePair<ApiEndpointId, string>(model.Configuration.Definition.EndpointId, cm));
                }
            }

            // now group endpoints with same method/route pair to other endpoint ids
            var di = new Dictionary<ApiEndpointId, ApiEndpointId[]>();
            // Example: A has GET /x, B has GET /x and POST /y, C has POST /y; the groups are GET
            // /x→{A,B} and POST /y→{B,C}, giving A→[B], B→[A,C], C→[B].
            foreach (var gr in dict.ToLookup(x => x.Value, x => x.Key))
            {
                foreach (var endpointId in gr)
                {
                    var existing = di.TryGetValue(endpointId, out var prev) ? prev : System.Array.Empty<ApiEndpointId>();

                    // Concatenating onto the earlier array and applying Distinct lists a partner
                    // only once when it collides on several pairs.
                    di[endpointId] = existing.Concat(gr.Where(x => !x.Equals(endpointId))).Distinct().ToArray();
                }
            }

            return di;
        }

        public Dictionary<ApiEndpointId, ApiEndpointCrossLinks> FindCrossLinks(ApiEndpointCompiledModel[] compiledModels)
        {
            var sameProject = GroupBySameProject(compiledModels);
            var sameRoutes = GroupByNormalizedUniqHTTPMethodAndRoute(compiledModels);
            // ToDictionary throws if two models share an endpoint ID; the lookup resolves partner
            // IDs to definitions and throws on an ID it lacks.
            var applicable = compiledModels.ToDictionary(x => x.Configuration.Definition.EndpointId, x => x.Configuration.Definition);

            var hash = new Dictionary<ApiEndpointId, ApiEndpointCrossLinks>();
            foreach (var compiledModel in compiledModels)
            {
                // all the endpoints that match the project criteria
                var pp = sameProject.TryGetValueOption(compiledModel.Configuration.Definition.EndpointId).DefaultValue(System.Array.Empty<ApiEndpointId>()).Select(x => applicable[x]).ToArray();

                // all other endpoints that have same route
                var routes = sameRoutes.TryGetValueOption(compiledModel.Configuration.Definition.EndpointId).DefaultValue(System.Array.Empty<ApiEndpointId>()).Select(x => applicable[x]).ToArray();
                var cr = new ApiEndpointCrossLinks(compiledModel.Configuration.Definition.EndpointId, pp, routes);

                // Endpoints missing from either grouping still get a record, with empty arrays for
                // that kind of link.
                hash[cr.EndpointId] = cr;
            }

            return hash;
        }

    }
}
