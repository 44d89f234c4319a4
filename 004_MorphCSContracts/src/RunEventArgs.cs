using System;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts
{
    /// <summary>
    /// An action of a run started or failed.
    /// </summary>
    public class RunActionEventArgs : EventArgs
    {
        public RunActionEventArgs(ActionBase action)
        {
            Action = action;
        }

        public ActionBase Action { get; }
    }

    /// <summary>
    /// An action of a run completed; WarningCount is the number of warnings of the whole run so far.
    /// </summary>
    public class RunActionCompletedEventArgs : RunActionEventArgs
    {
        public RunActionCompletedEventArgs(ActionBase action, int warningCount)
            : base(action)
        {
            WarningCount = warningCount;
        }

        public int WarningCount { get; }
    }

    /// <summary>
    /// A status text of a running project (what it is doing now).
    /// </summary>
    public class RunProjectStatusEventArgs : EventArgs
    {
        public RunProjectStatusEventArgs(string status)
        {
            Status = status;
        }

        public string Status { get; }

        /// <summary>Whether the client is to show the status as a notification as well.</summary>
        public bool ShowNotification { get; set; }
    }

    /// <summary>
    /// A transformation of a run started, completed or failed.
    /// </summary>
    public class RunTransformationEventArgs : EventArgs
    {
    }
}
