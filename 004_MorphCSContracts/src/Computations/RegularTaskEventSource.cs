/*
 * Marks a computation event as raised by a regular task, identified by a Guid.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class RegularTaskEventSource : ComputationItemEventSource
{
    public RegularTaskEventSource ()
    {
    }

    public Guid TaskId { get; set; }
}
