using System.Threading.Tasks;

using Morph.CSContracts.Actions;
using Morph.DataDrivers.Tableau;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class ActionCommandDispatcher
{
	#region Tableau

	/// <summary>
	/// Owns the driver. The finally block disposes it whether processing returns or throws, so
	/// callers must not reuse the driver afterwards.
	/// </summary>
	internal static async Task<ActionResult> RunTableauCommandAsync(EvaluationContext context, TableauCommandAction action, TableauServerCommandDriver driver)
	{
		try
		{
			return await ProcessTableauCommandAction(context, action, driver);
		}
		finally
		{
			Helper.disposer(driver);
		}
	}

	#endregion
}
