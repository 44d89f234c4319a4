using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Engine;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Reads a run's input into one container: the linked stream as the body text, decoded with the link's encoding,
/// and the records set.
/// </summary>
public sealed class RunSessionInputContainerBuilder : IRunSessionInputContainerBuilder
{
    private readonly IRunSessionInputDataRetrieveService _retrieveService;
    private readonly FSharpOption<InputDataStreamLink> _inputDataStream;
    private readonly FSharpOption<RunSessionInputDataRecordsSet> _inputRecordsSet;

    public RunSessionInputContainerBuilder(IRunSessionInputDataRetrieveService retrieveService,
        FSharpOption<InputDataStreamLink> inputDataStream, FSharpOption<RunSessionInputDataRecordsSet> inputRecordsSet)
    {
        _retrieveService = retrieveService ?? throw new ArgumentNullException(nameof(retrieveService));
        _inputDataStream = inputDataStream;
        _inputRecordsSet = inputRecordsSet;
    }

    public async Task<IncomingRequestContainer> BuildContainerAsync(CancellationToken cancellationToken)
    {
        var body = FSharpOption<string>.None;
        if (FSharpOption<InputDataStreamLink>.get_IsSome(_inputDataStream))
        {
            var link = _inputDataStream.Value;
            // made up: UTF-8 when the link names no encoding
            var encoding = FSharpOption<string>.get_IsSome(link.Encoding) ? Encoding.GetEncoding(link.Encoding.Value) : Encoding.UTF8;
            using var stream = await _retrieveService.RetrieveInputAsync(link.InputDataStreamToken, cancellationToken).ConfigureAwait(false);
            using var reader = new StreamReader(stream, encoding);
            body = FSharpOption<string>.Some(await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false));
        }

        var records = FSharpOption<RunSessionInputDataRecordsSet>.get_IsSome(_inputRecordsSet)
            ? _inputRecordsSet.Value.Item
            : Array.Empty<RunSessionInputDataRecord>();
        return IncomingRequestContainer.FromArray(body, records);
    }
}
