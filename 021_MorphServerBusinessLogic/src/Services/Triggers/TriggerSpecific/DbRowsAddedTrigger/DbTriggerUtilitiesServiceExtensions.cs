using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;

public static class DbTriggerUtilitiesServiceExtensions
{
    /// <summary>
    /// The field of a database trigger as the connector's table has it now: its name and column type.
    /// </summary>
    public static async Task<DbRowsAddedTriggerField> GetByNameFromConnector(this IDbTriggerUtilitiesService service,
        string connectorName, string tableName, string fieldName)
    {
        var column = await service.GetColumnAsync(connectorName, tableName, fieldName, CancellationToken.None).ConfigureAwait(false);
        return new DbRowsAddedTriggerField(column.Name, column.DataType);
    }
}
