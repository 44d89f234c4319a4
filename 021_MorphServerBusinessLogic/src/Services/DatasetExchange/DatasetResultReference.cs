using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// Reference to a completed computation result.
/// </summary>
/// <param name="ResultId">
/// Identifier of the result to open.
/// </param>
/// <param name="FilterBase64">
/// Optional Base64-encoded selection over the result. A `null` value means
/// "no selection" — the whole result comes through.
/// </param>
/// <param name="InitiatorContext">
/// Initiator context used when resolving the result.
/// </param>
public sealed record DatasetResultReference(
    string ResultId,
    string? FilterBase64,
    InitiatorContext InitiatorContext);
