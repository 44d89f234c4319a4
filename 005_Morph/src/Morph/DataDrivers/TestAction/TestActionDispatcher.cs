/*
 * Runs a test action by choosing a handler from the pair of runtime types of the action payload
 * and the data connector, then calling it with the dataset of the action's first input. Each
 * handler casts both arguments to the concrete types in its key, builds a Salesforce or SharePoint
 * driver for the connector, and switches on the payload's action kind to call one driver
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Salesforce;
using Morph.DataDrivers.SharePoint;
using SharePointHelpers = Morph.DataDrivers.SharePoint.SharePointHelpers;
using Morph.FSContracts;

namespace Morph.DataDrivers.TestAction;

public class TestActionDispatcher : IDisposable
{
	/// <summary>
	/// Handlers take the payload and connector as base types. The casts inside each handler hold
	/// because a handler is only reached through the key with those exact types.
	/// </summary>
	private delegate Task<CommandResult> ActionHandler(TestBAction.TestPayload p, Dataset d,
		DataConnectorBase connector, CancellationToken token);

	/// <summary>
	/// Keys are compared with exact types from GetType, so a subclass of a listed payload or
	/// connector type finds no entry and is reported as unsupported.
	/// </summary>
	private readonly Dictionary<(Type, Type), ActionHandler> _dispatch =
		new()
		{
			{
				(typeof(TestBAction.Salesforce), typeof(SalesforceDataConnector)),
				async static (test, dataset, connector, token) =>
				{
					var testCasted = (TestBAction.Salesforce)test;
					var connectorCasted = (SalesforceDataConnector)connector;
					// The `using` declaration disposes the Salesforce driver when the handler
					// returns, which is after the awaited call has finished.
					using var driver = new SalesforceDriver(connectorCasted);
					switch (testCasted.SalesforceAction)
					{
						case TestBAction.Salesforce.SfAction.Insert:
							var insertResult = await driver.InsertRecords(
								testCasted.ObjectName, 
								dataset, default, null, default, null, token);
							return insertResult;
						case TestBAction.Salesforce.SfAction.Update:
							var updateResult = await driver.UpdateRecords(
								testCasted.ObjectName,
								dataset, default, null, default, null, testCasted.IdFieldName, 
								default, token);
							return updateResult;
						case TestBAction.Salesforce.SfAction.Delete:
							var deleteResult = await driver.DeleteRecords(
								testCasted.ObjectName,
								dataset,
								testCasted.IdFieldName, 
								default, token);
							return deleteResult;
						// Any action kind not listed here throws instead of returning a result.
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			},
			{
				(typeof(TestBAction.Sharepoint), typeof(SharePointDataConnector)),
				async static (test, dataset, connector, token) =>
				{
					var testCasted = (TestBAction.Sharepoint)test;
					var connectorCasted = (SharePointDataConnector)connector;
					var sharepointDriver = new SharePointListDriver(connectorCasted);
					switch (testCasted.Action)
					{
						// This import ignores the incoming dataset. It reads the whole list with
						// ImportId set to true, so the returned dataset also carries the item IDs.
						case TestBAction.Sharepoint.SpAction.ListImportWithId:
							var options = SharePointHelpers
								.SharePointListImportDriverOptions.CreateDefault(testCasted
									.ListName);
							options.ImportId = true;
							var fields = await sharepointDriver.LoadDatasetAsync(
								options,
								token);
							return new CommandResult(new Dataset(fields), null);

						// Truncation has no data to report, so the empty result is returned once
						// the awaited call completes.
						case TestBAction.Sharepoint.SpAction.ListTruncate:
							await sharepointDriver.TruncateList(
								testCasted.ListName, dataset, token);
							return CommandResult.Empty;

						case TestBAction.Sharepoint.SpAction.ListInsertItems:
							var exportResult = await sharepointDriver.InsertItemsAsync(
								testCasted.ListName,
								dataset,
								default,
								null,
								default,
								token);
							return exportResult;

						case TestBAction.Sharepoint.SpAction.ListUpdateItems:
							var updateResult =
								await sharepointDriver.UpdateItemsAsync(
									testCasted.ListName,
									dataset, 
									testCasted.IdColumnName,
									default,
									null,
									default,
									token);
							return updateResult;
						case TestBAction.Sharepoint.SpAction.ListDeleteItems:
							var deleteResult = await sharepointDriver.DeleteItemsAsync(
								testCasted.ListName, dataset, testCasted.IdColumnName,
								token);
							return deleteResult;

						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		};

	public async Task<CommandResult> Execute(TestBAction action, DataConnectorBase connector,
		CancellationToken token)
	{
		// A missing action, payload or connector gives an empty result instead of an exception.
		if (action?.ActionPayload == null || connector == null)
		{
			return CommandResult.Empty;
		}

		// A type pair with no entry is an error, and the message names both runtime types.
		if (!_dispatch.TryGetValue((action.ActionPayload?.GetType(), connector?.GetType()), out var executor))
		{
			throw new Exception($"Payload and connector combination 'TestAction'" +
			          $"{action.ActionPayload?.GetType().Name} and {connector.GetType().Name} " +
			          $"is not supported");
		}

		// Only the dataset of the first input is passed on, whatever other inputs the action has.
		return await executor.Invoke(action.ActionPayload, action.FirstInput.Dataset, connector, token)
			.ConfigureAwait(false);
	}

	public void Dispose()
	{
	}
}
