/*
 * Adapts the shared catalog command editor to the row-command list returned by tkw(), casting each
 * generic command to CatalogItemRowCommand when it is added, removed or replaced. New commands are
 * created as row commands, so these casts hold for commands the editor creates. The title, header
 * and description come from localized resource strings.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Localization;

namespace AnalysisPanel
{
	internal sealed class CatalogRowCommandsEditor : CatalogCommandsEditorBase
	{
		protected override IEnumerable<CatalogItemCommandBase> GetRowCommands()
		{
			return tkw().RowCommands;
		}

		protected override CatalogItemCommandBase CreateRowCommand()
		{
			return new CatalogItemRowCommand();
		}

		protected override void AddRowCommand(CatalogItemCommandBase command)
		{
			tkw().RowCommands.Add((CatalogItemRowCommand)command);
		}

		protected override void RemoveRowCommand(CatalogItemCommandBase command)
		{
			tkw().RowCommands.Remove((CatalogItemRowCommand)command);
		}

		protected override void SetRowCommands(IEnumerable<CatalogItemCommandBase> commands)
		{
			// Builds a fresh list instead of editing the existing one; the typed range variable
			// casts every element, so any non-row command throws InvalidCastException.
			tkw().RowCommands = new List<CatalogItemRowCommand>(from CatalogItemRowCommand c in commands
				select c);
		}

		protected override string GetTitle()
		{
			return Localizer.Localize(ResourceStrings.hfd(-472224065));
		}

		protected override string GetHeaderText()
		{
			return Localizer.Localize(ResourceStrings.hfd(-472224096));
		}

		protected override string GetDescription()
		{
			return Localizer.Localize(ResourceStrings.hfd(-472224050));
		}
	}
}
