/*
 * Keeps an in-memory record of the last chosen data connector and whether it came from the shared
 * repository, and uses it to fill an empty connector definition. RememberConnector writes both
 * values and copies a non-empty shared name into the global configuration, which
 * RestoreLastConnector later reads back as shared. AutoSelectConnector first tries the remembered
 * connector when asked to, then falls back to the single connector of type T across the shared and
 * project collections.
 */
using System.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.DataConnectors;

internal static class ConnectorSelection
{
	/// <summary>
	/// Tells which collection lastConnectorName refers to: the shared repository when true, the
	/// project's connectors when false.
	/// </summary>
	private static bool isShared;
	private static string lastConnectorName = string.Empty;

	public static string GetLastConnectorName()
	{
		return lastConnectorName;
	}

	public static void SetLastConnectorName(string value)
	{
		lastConnectorName = value;
	}

	public static bool IsShared()
	{
		return isShared;
	}

	public static void SetShared(bool value)
	{
		isShared = value;
	}

	public static void RestoreLastConnector()
	{
		if (!string.IsNullOrEmpty(Morph.Global.Configuration.LastSharedDataConnectorName))
		{
			RememberConnector(Morph.Global.Configuration.LastSharedDataConnectorName, true);
		}
	}

	public static void RememberConnector(string name, bool shared)
	{
		SetLastConnectorName(name);
		SetShared(shared);

		// Only shared names are persisted; a project connector name stays in memory only.
		if (IsShared() && !string.IsNullOrEmpty(GetLastConnectorName()))
		{
			Morph.Global.Configuration.LastSharedDataConnectorName = GetLastConnectorName();
		}
	}

	public static void ClearUnsharedName()
	{
		// A shared name is kept, while a project-scoped name is dropped.
		if (!IsShared())
		{
			SetLastConnectorName(string.Empty);
		}
	}

	public static void AutoSelectConnector<T>(DataConnectorDefinition definition, bool preferLastConnector) where T : DataConnectorBase
	{
		// Only an empty definition is filled, so an existing choice is never overwritten.
		if (!definition.IsEmpty)
		{
			return;
		}

		if (!DataConnectorRepositoryManager.IsLoaded)
		{
			return;
		}

		var sharedConnectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();

		if (preferLastConnector)
		{
			var lastConnectorExists = false;

			if (!string.IsNullOrEmpty(GetLastConnectorName()))
			{
				// Both the key and a connector of type T with that name must exist, so a
				// remembered connector of another type is ignored.
				lastConnectorExists = IsShared()
					? sharedConnectors.KeyExists(GetLastConnectorName()) && sharedConnectors.OfType<T>().Any(c => c.Name == GetLastConnectorName())
					: Morph.Global.Project.DataConnectors.KeyExists(GetLastConnectorName()) && Morph.Global.Project.DataConnectors.OfType<T>().Any(c => c.Name == GetLastConnectorName());
			}

			if (lastConnectorExists)
			{
				definition.Name = GetLastConnectorName();
				definition.IsShared = IsShared();
				return;
			}
		}

		var sharedCount = sharedConnectors.OfType<T>().Count();
		var projectCount = Morph.Global.Project.DataConnectors.OfType<T>().Count();

		// Example: one shared and one project connector of type T sum to 2, so nothing is chosen.
		// With none of either, neither branch below matches and the definition stays empty.
		if (sharedCount + projectCount > 1)
		{
			return;
		}

		if (sharedCount == 1)
		{
			definition.Name = sharedConnectors.OfType<T>().First().Name;
			definition.IsShared = true;
			return;
		}

		if (projectCount == 1)
		{
			definition.Name = Morph.Global.Project.DataConnectors.OfType<T>().First().Name;
			definition.IsShared = false;
		}
	}
}
