using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;

namespace App.Connectors;

internal static partial class EventBusFunctions
{
    internal sealed partial class HandlerDispatcher
    {
        internal HandlerDispatcher(Morph.Server.FSLogic.Interfaces.IEventBusHandler[] handlers, Morph.Server.FSLogic.Services.EventBusService @this)
        {
            this.handlers = handlers;
            this.@this = @this;
        }

        /// <summary>
        /// Posts the event to each handler in turn.
        /// </summary>
        public override Unit Invoke(EventBase message)
        {
            foreach (var handler in this.handlers)
            {
                handler.Post(message);
            }

            return null;
        }
    }

    internal sealed partial class ProcessInboxFunction
    {
        internal ProcessInboxFunction(Morph.Server.FSLogic.Services.EventBusService @this)
        {
            this.@this = @this;
        }
    }
}
