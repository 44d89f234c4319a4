/*
 * Builds the not-found error from a task by passing its type and name to the two-argument
 * constructor.
 */
using Morph.CSContracts.Commands;

namespace Morph.DataDrivers.Tableau.RestApi.Exceptions;

public partial class ExtractRefreshTaskNotFoundException : Exception
{
    public ExtractRefreshTaskNotFoundException(TableauTask taskParams)
        : this(taskParams.TaskType, taskParams.Name)
    {
    }
}
