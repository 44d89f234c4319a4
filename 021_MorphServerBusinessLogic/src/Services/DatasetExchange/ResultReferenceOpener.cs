namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Opens a completed computation result as a dataset stream. The result is resolved through
/// `IResultManagerService` and converted with the reference's selection applied.
/// </summary>
internal static class ResultReferenceOpener
{
    public static async Task<IDatasetExchangeContainer> OpenAsync(
        IResultManagerService resultManagerService,
        DatasetResultReference reference,
        string? spaceNameNormalized,
        CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(resultManagerService);
        ArgumentNullException.ThrowIfNull(reference);

        var result = await resultManagerService.GetResult(
                         reference.InitiatorContext,
                         reference.ResultId,
                         spaceNameNormalized,
                         token)
                         .ConfigureAwait(false);

        // A missing result owns nothing further, so the handle is released here and no container
        // holds it.
        if (result.IsNotFound)
        {
            result.Dispose();
            return DatasetExchangeContainer.NotFound();
        }

        var converter = new ComputationResultConverter(
            result,
            ComputationResultConverter.OutputFormat.AsIs,
            reference.FilterBase64);

        try
        {
            // From here the converter owns work on the result; any failure before the container
            // takes the disposables must release both by hand.
            var stream = await converter.ConvertGetResultStream(token)
                                        .ConfigureAwait(false);

            // Dispose order rides the stack: the stream first (when owned), then the
            // converter, then the result handle.
            var disposables = new Stack<IDisposable>();
            disposables.Push(result);
            disposables.Push(converter);

            // When the converter keeps the stream, the container must not dispose it, or the
            // converter's own disposal would act on a closed stream.
            if (converter.CallerMustDisposeStream)
            {
                disposables.Push(stream);
            }

            // A stream produced by the converter has an exact length; otherwise the
            // result's estimate is used.
            return new DatasetExchangeContainer(
                stream,
                converter.CallerMustDisposeStream ? stream.Length : result.EstimatedSize,
                [],
                null,
                disposables);
        }
        catch
        {
            // The stream is not disposed here because on the failure paths it was never obtained
            // or handed over.
            converter.Dispose();
            result.Dispose();
            throw;
        }
    }
}
