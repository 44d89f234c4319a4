using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// A progress sink that runs its handler on the reporting thread, at once (where
    /// <see cref="Progress{T}"/> would post it to a captured context).
    /// </summary>
    public sealed class DirectProgress<T> : IProgress<T>
    {
        private readonly Action<T> _handler;

        public DirectProgress(Action<T> handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void Report(T value) => _handler(value);
    }
}
