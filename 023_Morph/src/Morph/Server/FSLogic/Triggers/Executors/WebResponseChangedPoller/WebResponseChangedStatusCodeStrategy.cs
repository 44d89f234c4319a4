/*
 * Chooses a trigger action for a polled web response by putting its HTTP status code into the 2xx,
 * 4xx or 5xx group and looking that group up in actionMap. Codes outside these ranges, such as 1xx
 * or 3xx, get Ignore.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller;
using System;


using static Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.Triggers.TriggerFilters.TriggerAction>;

using HttpStatusCode = System.Net.HttpStatusCode;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    [Serializable]
    public partial class WebResponseChangedStatusCodeStrategy: WebResponseChangedStrategy {
        /// <summary>
        /// If Web Response matches a http code range which belongs to map, 
        /// specified action should be taken
        /// </summary>
        internal FSharpMap<WebResponseHttpCodeGroup, TriggerAction> actionMap;

        /// <summary>
        /// A code in a covered range whose group has no map entry returns None, not Some(Ignore).
        /// For example, 404 with no Group400 key gives None, while 302 gives Some(Ignore).
        /// </summary>
        internal FSharpOption<TriggerAction> getAction(HttpStatusCode statusCode) =>

            (int)statusCode >= 200 && (int)statusCode < 300 ? MapModule.TryFind(WebResponseHttpCodeGroup.Group200, this.actionMap)

            : (int)statusCode >= 400 && (int)statusCode < 500 ? MapModule.TryFind(WebResponseHttpCodeGroup.Group400, this.actionMap)

            : (int)statusCode >= 500 && (int)statusCode < 600 ? MapModule.TryFind(WebResponseHttpCodeGroup.Group500, this.actionMap)

            :


                    Some(TriggerAction.Ignore) ;
    }
}
