using System.Threading;

namespace Morph.Server.FSLogic.DriveMapping;

public partial class SemaphoreReleaser
{
    /// <summary>
    /// Holds a semaphore the caller has entered; disposing releases it.
    /// </summary>
    public SemaphoreReleaser(SemaphoreSlim semaphore)
    {
        this.semaphore = semaphore;
    }

    public void Dispose()
    {
        this.semaphore.Release();
    }
}
