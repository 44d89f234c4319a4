namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Thrown when a dataset selection does not match the dataset contents.
/// </summary>
/// <remarks>
/// The inner exception is preserved for diagnostics. Callers must avoid disclosing it in
/// client-visible responses — it may carry the local dataset file path.
/// </remarks>
public sealed class DatasetSelectionException : Exception
{
    public DatasetSelectionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Runs a dataset selection operation, translating any exception it throws into
    /// `DatasetSelectionException`. `OperationCanceledException` and `DatasetSelectionException`
    /// propagate unchanged.
    /// </summary>
    public static T Wrap<T>(Func<T> selectionOperation)
    {
        // Checked before the try, so a null delegate surfaces as ArgumentNullException rather than
        // being wrapped.
        ArgumentNullException.ThrowIfNull(selectionOperation);

        try
        {
            return selectionOperation();
        }
        catch (Exception exception) when (exception is
                                              not OperationCanceledException
            and not DatasetSelectionException)
        {
            // The inner exception is kept for diagnostics only; its message is not copied into
            // the client-facing text.
            throw new DatasetSelectionException(
                "The selection does not match the dataset.",
                exception);
        }
    }
}
