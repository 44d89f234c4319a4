using System.Collections.Generic;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// Starts the jobs of the attached spaces at their scheduled times, and on request.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Called with a job whose run failed; set on the jobs of the spaces attached.
        /// </summary>
        FSharpOption<FSharpFunc<Job, Unit>> NotifyFailure { get; set; }

        /// <summary>
        /// Called with a job whose run succeeded; set on the jobs of the spaces attached.
        /// </summary>
        FSharpOption<FSharpFunc<Job, Unit>> NotifySuccess { get; set; }

        void AttachSpace(SpaceBase space);
        void AttachSpaces(IEnumerable<SpaceBase> spaces);
        void ReplaceLogger(ServerLogger newLogger);
        void StartJob(Job job, RunSession runSession);
        void CancelJob(Job job);
        bool IsRunning { get; }
        void Start();
        void Stop();
        event FSharpHandler<Job> OnBeforeTaskStarted;
    }
}
