namespace Morph.Server.BusinessLogic.Services.DatasetExchange
{
    /// <summary>
    /// Composite key combining a ticket id with the normalized name of the target space.
    /// </summary>
    internal readonly record struct DatasetExchangeKey(string TicketId, string SpaceNameNormalized);
}
