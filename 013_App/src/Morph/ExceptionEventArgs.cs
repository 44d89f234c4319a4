using System;

namespace Morph
{
    /// <summary>
    /// Represents the event data when an exception occurs.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Exception is null until set, and the constructor accepts null.
        /// </summary>
        public Exception Exception { get; set; } = default;

        public ExceptionEventArgs(Exception ex)
        {
            Exception = ex;
        }
    }

    /// <summary>
    /// Represents the event data when an exception occurs during an operation.
    /// </summary>
    public class OperationExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; } = default;
        public string Operation { get; set; } = string.Empty;

        /// <summary>
        /// Operation may end up null despite its empty-string initialiser, because the constructor
        /// always assigns the argument.
        /// </summary>
        public OperationExceptionEventArgs(Exception ex, string operation = null)
        {
            Exception = ex;
            Operation = operation;
        }
    }
}
