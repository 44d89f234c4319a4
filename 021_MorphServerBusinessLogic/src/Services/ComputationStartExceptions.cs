using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Возникает при неудачном запуске вычислений
    /// </summary>
    public class ComputationStartingFailedException : Exception
    {
        public ComputationStartingFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Базовый класс исключений для случаев, когда запуск вычислений запрещён
    /// </summary>
    public class ComputationStartForbiddenException : ComputationStartingFailedException
    {
        public ComputationStartForbiddenException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Возникает, если превышено максимально разрешённое количество одновременно запущенных задач
    /// </summary>
    public class AttemptFailedDueToSimlRunsExceededException : ComputationStartForbiddenException
    {
        public AttemptFailedDueToSimlRunsExceededException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Возникает при попытке выполнения заблокированной задачи
    /// </summary>
    public class AttemptFailedDueToTaskDisabledException : ComputationStartForbiddenException
    {
        public AttemptFailedDueToTaskDisabledException(string message) : base(message)
        {
        }
    }
}
