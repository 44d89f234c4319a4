/*
 * Defines a run session's time limit as one of three subtypes: no limit, fail after a span, or
 * cancel after a span. Each timed kind keeps a TimeSpan privately. It exposes the span to
 * protobuf-net only as a 64-bit tick count, so the wire carries a plain integer.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.RunSessions;

/// <summary>
/// FailAfter carries tag 101 and CancelAfter carries 102, whatever order the classes appear in
/// below.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(RunSessionTimeLimitDtoNoLimit))]
[ProtoInclude(101, typeof(RunSessionTimeLimitDtoFailAfter))]
[ProtoInclude(102, typeof(RunSessionTimeLimitDtoCancelAfter))]
public abstract class RunSessionTimeLimitDto
{
}

[ProtoContract]
public sealed class RunSessionTimeLimitDtoNoLimit : RunSessionTimeLimitDto
{
}

[ProtoContract]
public sealed class RunSessionTimeLimitDtoCancelAfter : RunSessionTimeLimitDto
{
    private TimeSpan _timeSpan;

    /// <summary>
    /// Converts through TimeSpan ticks of 100 nanoseconds, so a round trip is exact. For example,
    /// 30 seconds is sent as 300,000,000 and rebuilt as 30 seconds.
    /// </summary>
    [ProtoMember(1)]
    public long TimeSpanTicks
    {
        get { return _timeSpan.Ticks; }
        set { _timeSpan = new TimeSpan(value); }
    }

    public RunSessionTimeLimitDtoCancelAfter(TimeSpan timeSpan)
    {
        _timeSpan = timeSpan;
    }

    /// <summary>
    /// Used by deserialization. The span stays zero until TimeSpanTicks is set.
    /// </summary>
    public RunSessionTimeLimitDtoCancelAfter()
    {
    }
}

[ProtoContract]
public sealed class RunSessionTimeLimitDtoFailAfter : RunSessionTimeLimitDto
{
    private TimeSpan _timeSpan;

    /// <summary>
    /// Uses the same tick conversion as the cancel limit above.
    /// </summary>
    [ProtoMember(1)]
    public long TimeSpanTicks
    {
        get { return _timeSpan.Ticks; }
        set { _timeSpan = new TimeSpan(value); }
    }

    public RunSessionTimeLimitDtoFailAfter(TimeSpan timeSpan)
    {
        _timeSpan = timeSpan;
    }

    public RunSessionTimeLimitDtoFailAfter()
    {
    }
}
