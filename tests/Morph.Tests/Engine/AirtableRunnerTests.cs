using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.Engine;

// The Airtable runners as the dispatch calls them. The driver's API address is a constant, so only a rule
// that stops the run before any request is tested.
public class AirtableRunnerTests
{
    /// <summary>An update whose row ids column is not in the input maps no row to _Id and is refused before sending.</summary>
    [Fact]
    public void Update_without_the_row_ids_column_is_refused()
    {
        var action = new AirtableCommandAction { CommandType = AirtableCommandType.Update, RowIdsColumnName = "RecordId" };
        action.TableName.Value = "Tasks";
        var context = ConnectorRunnerTests.Place(action, action, new AirtableDataConnector { PAT = "pat", BaseId = "app1" });

        var error = Assert.ThrowsAny<Exception>(() => AirtableActionRunner.RunAirtableCommandAsync(context, action).GetAwaiter().GetResult());
        Assert.Contains("_-1523343978", error.ToString());
    }
}
