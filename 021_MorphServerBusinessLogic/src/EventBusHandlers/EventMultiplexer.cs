/*
 * Collects one event of each expected type and, once every expected type has arrived, runs a
 * single completion handler that can read the collected events back through the Get methods.
 * PushEventAsync does the matching under a lock and fires the handler at most once, after which
 * the multiplexer is inactive and releases its state.
 */
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public class EventMultiplexer
    {
        private Func<EventMultiplexer, CancellationToken, Task> _allEventsReceivedHandler;
        private List<object> _receivedEvents = new List<object>();
        private HashSet<Type> _expectedTypes;
        
        private bool _isActive = true;
        private readonly object _sync = new object();

        public bool IsActive => _isActive;

        public EventMultiplexer(Type[] expectedTypes, Func<EventMultiplexer,CancellationToken,Task> allEventsReceivedHandler)
        {
            _allEventsReceivedHandler = allEventsReceivedHandler;
            _expectedTypes = new HashSet<Type>(expectedTypes ?? throw new ArgumentNullException(nameof(expectedTypes)));
        }

        public async Task PushEventAsync(object @event, CancellationToken cancellationToken)
        {
            // Unlocked early exit; the check inside the lock below is the one that decides.
            if (!_isActive)
            {
                return;
            }

            bool triggerAfterEvaluation = false;

            lock (_sync)
            {
                if (!_isActive)
                {
                    return;
                }

                // Matching is by exact runtime type, and Remove succeeds only for the first event
                // of each type, so duplicates and unexpected types are ignored.
                if (_expectedTypes.Remove(@event.GetType()))
                {
                    _receivedEvents.Add(@event);
                    if (_expectedTypes.Count == 0)
                    {
                        triggerAfterEvaluation = true;
                        _isActive = false;
                    }
                }
            }


            if (triggerAfterEvaluation)
            {
                _isActive = false;
                try
                {
                    // Runs outside the lock, so the handler can call the Get methods; those
                    // methods work only until the finally block below nulls the list.
                    await _allEventsReceivedHandler.Invoke(this, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    _allEventsReceivedHandler = null;
                    _receivedEvents.Clear();
                    _receivedEvents = null;
                    _expectedTypes = null;
                }
            }
        }

        public TMessage GetFirstReceivedMessage<TMessage>()
        {
            return _receivedEvents.OfType<TMessage>().First();
        }

        public TMessage GetLastReceivedMessage<TMessage>()
        {
            return _receivedEvents.OfType<TMessage>().Last();
        }

        public TMessage[] GetReceivedMessages<TMessage>()
        {
            return _receivedEvents.OfType<TMessage>().ToArray();
        }
    }
}
