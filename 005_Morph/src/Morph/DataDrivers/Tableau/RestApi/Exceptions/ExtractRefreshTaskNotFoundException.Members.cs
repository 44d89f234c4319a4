using Morph.CSContracts;

namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

/// <summary>
/// The constructor that the task constructor calls: the message names the task's type and the
/// data source or workbook name (worded as in the copy of this exception in RestApi/DtdClasses.cs).
/// </summary>
public partial class ExtractRefreshTaskNotFoundException
{
    public ExtractRefreshTaskNotFoundException(TableauTaskType type, string datasetOrWorkbookName)
        : base($"Extract refresh task for {type.ToString()} '{datasetOrWorkbookName}' was not found.")
    {
    }
}
