/*
 * Shows an action's table data, raises FilterApplied, and can be cancelled.
 */
using Morph.CSContracts.Actions;
using System;

interface IFilterHost
{
	void ShowData(ActionBase action, string tableName);

	event EventHandler FilterApplied;
	void Cancel();
}
