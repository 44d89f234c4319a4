/*
 * Fluent journal query options: each setter returns an IJournalQueryBuilder so calls can be
 * chained.
 */
using Morph.Server.Dto.V1.Journal;

namespace Morph.Server.WebConsole.Helper;

public interface IJournalQueryBuilder
{
    IJournalQueryBuilder WithContinuationToken(string token);

    IJournalQueryBuilder WithDirection(NavigationDirectionDto directionDto);

    IJournalQueryBuilder WithMaxItems(ushort maxItems);
}
