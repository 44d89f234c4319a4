namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Thrown when a dataset file differs from the version captured on its first access.
/// </summary>
public sealed class DatasetFileChangedException : Exception
{
    /// <summary>
    /// Carries only a message; nothing about the two versions is kept on the exception.
    /// </summary>
    public DatasetFileChangedException(string message)
        : base(message)
    {
    }
}
