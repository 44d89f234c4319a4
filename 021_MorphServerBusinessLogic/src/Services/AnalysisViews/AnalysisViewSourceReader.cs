using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// Header reader that extracts an analysis view from the leading bytes of an asset stream.
/// The asset bytes are streamed through <see cref="SeekableStreamStorage.MakeSeekableForHeaderAsync"/>
/// instead of materialising the whole bundle, capping the in-memory buffer at 16 MiB.
/// </summary>
public static class AnalysisViewSourceReader
{
    /// <summary>
    /// 16 MiB cap on the seekable header buffer. Bundles whose view does not fit inside the cap
    /// return nothing rather than rematerialising the whole asset.
    /// </summary>
    public const int HeaderCapBytes = 16 * 1024 * 1024;

    /// <summary>
    /// Reads the leading bytes of <paramref name="source"/>, hands them to
    /// <seealso cref="HIBCDeserializer.GetAnalysisView(Stream,CancellationToken)"/>, and returns either the
    /// saved view JSON or <see cref="string.Empty"/> when no view could be extracted. Logs at
    /// <c>Warning</c> when the cap was reached but the deserializer could not recover a view, so that
    /// operators can see that <see cref="HeaderCapBytes"/> may need to be raised.
    /// </summary>
    /// <param name="source">
    /// Source byte stream. Owned by the caller; this method disposes only the seekable wrapper it
    /// internally materialises from the source.
    /// </param>
    /// <param name="sourceDescription">
    /// Human-readable description threaded into the warning log line so operators can correlate the
    /// cap-reached event with the asset that triggered it.
    /// </param>
    /// <param name="token">Cancellation token, forwarded to both the header materialisation and the deserializer.</param>
    /// <returns>
    /// <see cref="string.Empty"/> when no view could be extracted; otherwise the
    /// <see cref="AnalysisView.Save(string,bool)"/> JSON. Never returns <see langword="null"/>.
    /// </returns>
    public static async Task<string> ReadAsync(
        Stream source,
        string sourceDescription,
        CancellationToken token)
    {
        // Disposing the seekable wrapper here releases only the header buffer; the caller still
        // owns and disposes source.
        await using var seekable = await SeekableStreamStorage
            .MakeSeekableForHeaderAsync(source, HeaderCapBytes, token)
            .ConfigureAwait(false);

        AnalysisView? view;
        try
        {
            // The deserializer sees only the buffered prefix, so a view ending beyond
            // HeaderCapBytes surfaces as EndOfStreamException or a null view.
            view = HIBCDeserializer.GetAnalysisView(seekable.Stream, token);
        }
        catch (EndOfStreamException eosEx) when (seekable.CapReached)
        {
            // Header cap reached and the deserializer still couldn't extract a view; surface at
            // warning so operators can spot caps that need raising.
            Loggers.WebConsole.Warning(
                eosEx,
                "AnalysisView metadata exceeds the {Cap}-byte header cap for {Source}; the cap may need to be raised.",
                HeaderCapBytes,
                sourceDescription);
            // Returning empty instead of rethrowing keeps oversized headers from failing the read;
            // the when filter lets an EndOfStreamException on a short asset that never hit the cap
            // propagate.
            return string.Empty;
        }

        // A null view with the cap reached means the view may lie past the buffered bytes; a null
        // view without the cap means the asset simply has none, so no warning is logged.
        if (view is null && seekable.CapReached)
            Loggers.WebConsole.Warning(
                "AnalysisView not found within the first {Cap} bytes of {Source}; the header cap may need to be raised.",
                HeaderCapBytes,
                sourceDescription);

        // Either a null view or a null Save result collapses to string.Empty, which keeps the
        // never-null return promise.
        var json = view?.Save(nameof(AnalysisView), false)?.ToString();
        return json ?? string.Empty;
    }
}
