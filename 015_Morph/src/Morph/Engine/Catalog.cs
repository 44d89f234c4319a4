/*
 * Runs a catalog retrieval for a retrieve-catalog-item action and turns its outcome into an action
 * result. RetrieveCatalogItem builds a converter from each catalog parameter to a name/value pair
 * and resolves a feature token for the item's dataset. It passes these, the model parameters and
 * the source servers to DataFactory.ExecCatalog. The awaited retrieval result then goes, with the
 * action, to ToActionResult.
 */
namespace Morph.Engine
{
    using Ply;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Microsoft.FSharp.Core;
    using Morph.Server.Sdk.Model;
    using Morph.Server.Sdk.Helper;
    using Morph.Server.Sdk.Client;
    using Morph.Server.Sdk.Interfaces;

    using Morph.Engine.Types;

    using CS = CSContracts;
    using FS = FSContracts;
    using static Ply.TplPrimitives;

    using System.Threading.Tasks;
    using Morph.CSContracts.Catalog;

    internal static class Catalog {

        internal static Ply<ActionResult> ToActionResult(CS.Actions.RetrieveCatalogItemAction action,
                                                         FS.Catalog.RetrievalResult result) {
            // A transparent result leaves the schema as it is, so the first input's fields are
            // reused and only the retrieval warnings are carried over; the third warning slot is
            // always empty.
            if (result is FS.Catalog.RetrievalResult.Transparent) {
                var transparent = (FS.Catalog.RetrievalResult.Transparent)result;

                var warnings = transparent.warnings;
                var warningArray = warnings.ToArray();
                var res = new ActionResult(action.FirstInput.Dataset.Fields,
                                           warningArray,
                                           new CS.Errors.Warning[0],
                                           null);

                return new Ply<ActionResult>(res);
            }

            // Any result that is not transparent is cast to the dataset case, so any other case
            // makes this cast throw InvalidCastException.
            var dataset = (FS.Catalog.RetrievalResult.Dataset)result;
            var datasetWarnings = dataset.warnings;
            var data = dataset.data;
            var datasetWarningArray = datasetWarnings.ToArray();
            // Here the output fields come from the retrieved data rather than from the input
            // dataset.
            var fields = action.NewFields(data);
            var datasetRes = new ActionResult(fields, datasetWarningArray, new CS.Errors.Warning[0], null);

            return new Ply<ActionResult>(datasetRes);
        }

        internal static Task<ActionResult> RetrieveCatalogItem(EvaluationContext context,
                                                               FSharpFunc<bool, FSharpFunc<string, Unit>> updateFun,
                                                               CS.Actions.RetrieveCatalogItemAction action,
                                                               IFeatureTokenProvider featureProvider) {
            // runAsTask runs the Ply-producing body and returns its result as a Task.
            return runAsTask(FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ => {
                // assemble arguments for call to catalog
                var callArg = FSharpFunc<CS.Actions.CatalogParameter, KeyValuePair<string, string>>.FromConverter(o => new KeyValuePair<string, string>(o.ParameterName, o.Value.GetTextValue(context.Model.Parameters, action.FirstInput)));
                var item = action.item;
                var token = item.CatalogItem;
                
                var catToken = featureProvider.GetFeatureToken(token.Dataset);
                // evaluate call parameters with respect to the inbound dataset.

                // call the data driver
                var cs = action.item.CatalogItem.SourceServers;
                // updateFun gets only its first argument, false, which leaves a string-to-unit
                // callback that travels with the source servers into the catalog call.
                var ss = Tuple.Create(cs, updateFun.Invoke(false));
                var awt = DataFactory.ExecCatalog(catToken, callArg, context.Model.Parameters, ss).GetAwaiter();

                // The awaited catalog result and the action are handed to ToActionResult, which
                // builds the final Ply.
                return awt.
                    ContinueCallWith(Catalog.ToActionResult, action);
            }));
        }
    }
}
