/*
 * Empties an event handler by removing each delegate in its invocation list in turn and writing
 * the result back through the ref parameter, so the caller's field ends up null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util;

public static class EventsUtil
{
    // Remove all events from an EventHandler
    public static void CleanupSubscribedEvents<T>(ref EventHandler<T>? eventHandler)
    {
        if (eventHandler != null)
        {
            var eventInvocations = eventHandler.GetInvocationList();
            foreach (var eventInvocation in eventInvocations)
            {
                eventHandler = (EventHandler<T>)Delegate.Remove(eventHandler, eventInvocation as EventHandler<T>);
            }
        }
    }
}
