using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Hands out an object and runs the given action once when disposed; the object itself is not disposed here.
    /// </summary>
    public sealed class DisposableContainer<T> : IDisposable
    {
        private Action<T> _onDispose;

        public DisposableContainer(T obj, Action<T> onDispose)
        {
            Object = obj;
            _onDispose = onDispose;
        }

        public T Object { get; }

        public void Dispose()
        {
            var onDispose = _onDispose;
            _onDispose = null;
            onDispose?.Invoke(Object);
        }
    }
}
