using System;

namespace Morph.DataDrivers.Tableau.RestApi
{
    /// <summary>
    /// Holds a disposable value and disposes it with itself, unless DontDispose was called first:
    /// then the value's ownership has passed on (a response whose content stream was handed out).
    /// </summary>
    public sealed class OptionallyDisposable<T> : IDisposable where T : IDisposable
    {
        private bool dispose = true;

        public OptionallyDisposable(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public void DontDispose()
        {
            dispose = false;
        }

        public void Dispose()
        {
            if (dispose)
                Value?.Dispose();
        }
    }
}
