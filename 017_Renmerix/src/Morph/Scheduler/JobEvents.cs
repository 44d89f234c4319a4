using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Morph.Scheduler
{
    /// <summary>
    /// A property of one job of a space changed.
    /// </summary>
    public class JobPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public JobPropertyChangedEventArgs(Job job, string propertyName) : base(propertyName)
        {
            Job = job;
        }

        public Job Job { get; }
    }

    public delegate void JobPropertyChangedEventHandler(object sender, JobPropertyChangedEventArgs e);

    /// <summary>
    /// One job of a space logged a record.
    /// </summary>
    public class JobLogEventArgs : EventArgs
    {
        public JobLogEventArgs(Job job, LogRecord logRecord)
        {
            Job = job;
            LogRecord = logRecord;
        }

        public Job Job { get; }
        public LogRecord LogRecord { get; }
    }

    public delegate void JobLogEventHandler(object sender, JobLogEventArgs e);
}
