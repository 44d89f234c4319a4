/*
 * Holds a retry timeout and the interval between attempts, and derives how many retries fit inside
 * the timeout.
 */
namespace Morph.CSContracts.Util;

public struct TimedRetryArgs
{
    /// <summary>
    /// Never assigned, so it keeps the default value: zero timeout and zero interval, which gives a
    /// MaxRetries of 0.
    /// </summary>
    public static TimedRetryArgs NoRetry;

    private readonly TimeSpan m_timeout;
    private readonly TimeSpan m_interval;

    public TimedRetryArgs(TimeSpan timeout, TimeSpan interval)
    {
        m_timeout = timeout;
        m_interval = interval;
    }

    public TimedRetryArgs(int numRetries, TimeSpan interval)
    {
        // Stores the total time, so MaxRetries returns numRetries again.
        m_timeout = new TimeSpan(interval.Ticks * numRetries);
        m_interval = interval;
    }

    /// <summary>
    /// Truncated ratio: a 10 s timeout with a 3 s interval gives 3. A zero interval gives 0 instead
    /// of dividing by zero.
    /// </summary>
    public int MaxRetries { get { return Interval.Ticks == 0 ? 0 : (int)(Timeout.Ticks / (double)Interval.Ticks); } }
    public readonly TimeSpan Timeout { get { return m_timeout; } }
    public readonly TimeSpan Interval { get { return m_interval; } }
}
