/*
 * Event for a change to task groups, whose EventSource is whatever source type was stored in its
 * internal field.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.Server.FSLogic.Events {
    [Serializable]
    public sealed class TaskGroupsChangedEvent : UserActionsSpaceRelatedEvent {
        /// <summary>
        /// Only code in this assembly can set this; if never set, it holds the enum's default
        /// value.
        /// </summary>
        internal EventSourceType sourceType;

        public override EventSourceType EventSource {
            get {
                return sourceType;
            }
        }
    }
}
