/*
 * Creates batchers by passing the caller's interval, optional preprocessor and batch callback
 * through unchanged, along with a fixed second TimeSpan of one day.
 */
using System;
using System.Collections.Generic; 
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Factory for creating MessageBatcher instances.
    /// </summary>
    public class MessageBatcherFactory<T> : IMessageBatcherFactory<T>
    {
        public IMessageBatcher<T> Create(TimeSpan intervalMs, Func<IEnumerable<T>, T[]>? preprocessor, Func<T[], System.Threading.Tasks.ValueTask> onBatchReady)
        {
            return new MessageBatcher<T>(intervalMs, TimeSpan.FromDays(1), preprocessor, onBatchReady);
        }
    }
}
