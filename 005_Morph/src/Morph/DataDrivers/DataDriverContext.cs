/*
 * Carries a cancellation token and an optional warning callback for data drivers, so long-running
 * work can report non-fatal problems and stop when cancellation is requested.
 */
using System;
using System.Threading;

namespace Morph.DataDrivers
{
    public class DataDriverContext
    {
        private readonly Action<string> warningCallback;
        public readonly CancellationToken CancellationToken;

        public DataDriverContext(Action<string> warningCallback,
            CancellationToken cancellationToken)
        {
            this.warningCallback = warningCallback;
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Leaves the warning callback null, so TriggerWarning drops every warning.
        /// </summary>
        public DataDriverContext(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public void TriggerWarning(string warningText)
        {
            if (warningCallback != null)
            {
                warningCallback(warningText);
            }
        }

        public void ThrowIfCancellationRequested()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }
    }
}
