using System;

namespace Morph.Scheduler
{
    /// <summary>
    /// A job a collection of jobs holds: known by its id.
    /// </summary>
    public interface IJob
    {
        Guid ID { get; }
    }
}
