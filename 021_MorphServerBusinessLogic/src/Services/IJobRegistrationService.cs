using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Cancellation of distributed jobs by id: a job registers for its token, anyone may cancel it,
    /// and the job completes to drop the registration.
    /// </summary>
    public interface IJobRegistrationService
    {
        CancellationToken Register(Guid distributedJobId);

        void Cancel(Guid distributedJobId);

        void Complete(Guid distributedJobId);
    }
}
