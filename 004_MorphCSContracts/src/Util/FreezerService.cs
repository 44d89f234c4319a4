using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The freezes of the spaces: each freeze of a space is kept under its scope object until its time
    /// passes or it is unfrozen with the same scope; a wait returns once the space has no freeze left.
    /// Space names are compared without regard to case.
    /// </summary>
    public class FreezerService : IFreezerService
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, Dictionary<object, DateTime>> _freezes = new(StringComparer.OrdinalIgnoreCase);
        private TaskCompletionSource<bool> _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public async Task WaitAsync(string spaceName, CancellationToken token)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                Task changed;
                TimeSpan remaining;
                lock (_sync)
                {
                    remaining = Remaining(spaceName);
                    changed = _changed.Task;
                }

                if (remaining <= TimeSpan.Zero)
                    return;

                await Task.WhenAny(changed, Task.Delay(remaining, token)).ConfigureAwait(false);
            }
        }

        public void Wait(string spaceName, CancellationToken token) => WaitAsync(spaceName, token).GetAwaiter().GetResult();

        public void Freeze(string spaceName, object scope, DateTime till)
        {
            lock (_sync)
            {
                if (!_freezes.TryGetValue(spaceName, out var scopes))
                    _freezes[spaceName] = scopes = new Dictionary<object, DateTime>();
                scopes[scope] = till;
                Signal();
            }
        }

        public void Unfreeze(string spaceName, object scope)
        {
            lock (_sync)
            {
                if (_freezes.TryGetValue(spaceName, out var scopes) && scopes.Remove(scope) && scopes.Count == 0)
                    _freezes.Remove(spaceName);
                Signal();
            }
        }

        // How long the latest freeze of the space still lasts (zero or less: not frozen).
        private TimeSpan Remaining(string spaceName)
        {
            if (!_freezes.TryGetValue(spaceName, out var scopes) || scopes.Count == 0)
                return TimeSpan.Zero;
            return scopes.Values.Max() - DateTime.UtcNow;
        }

        private void Signal()
        {
            _changed.TrySetResult(true);
            _changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
