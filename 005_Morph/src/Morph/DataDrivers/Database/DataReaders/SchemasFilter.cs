/*
 * Decides which schema names pass. An inactive filter passes every name. An active whitelist
 * passes only listed names, and an active blacklist passes every name not listed. Filters are
 * built from a connector's settings, as an inactive empty default, or as a one-name whitelist.
 * ApplyTo filters a sequence lazily through IsAllowed.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Database.DataReaders
{
	public struct SchemasFilter
	{
		public bool IsActive;
		public FilterSchemasMode Mode;
		public HashSet<string> List;

		public static SchemasFilter FromConnector(IDataConnectorWithSchemas connector)
		{
			return new SchemasFilter
			{
				IsActive = connector.FilterSchemas,
				Mode = connector.FilterSchemasMode,
				// Filter is CaseInsensitive
				List = new HashSet<string>(connector.Schemas, StringComparer.InvariantCultureIgnoreCase)
			};
		}

		/// <summary>
		/// Because IsActive is false, Mode and the empty set have no effect on IsAllowed.
		/// </summary>
		public static SchemasFilter CreateEmpty()
		{
			return new SchemasFilter
			{
				IsActive = false,
				Mode = FilterSchemasMode.Blacklist,
				List = new HashSet<string>()
			};
		}

		/// <summary>
		/// This set uses the default comparer, so unlike FromConnector the match is case-sensitive:
		/// "Sales" does not pass a whitelist of "sales".
		/// </summary>
		public static SchemasFilter WhiteListWithASingleSchema(string schemaName)
		{
			return new SchemasFilter()
			{
				IsActive = true,
				Mode = FilterSchemasMode.Whitelist,
				List = new HashSet<string>()
				{
					schemaName
				}
			};
		}

		public bool IsAllowed(string schemaName)
		{
			if (!this.IsActive)
			{
				return true;
			}
			// When IsActive is true, List must not be null, and a default-constructed struct
			// leaves it null.
			var isInList = this.List.Contains(schemaName);
			// Example: for an active blacklist {"tmp"}, "tmp" gives false and "dbo" gives true.
			return (isInList && this.Mode == FilterSchemasMode.Whitelist) || (!isInList && this.Mode == FilterSchemasMode.Blacklist);
		}

		public IEnumerable<string> ApplyTo(IEnumerable<string> schemaNames)
		{
			return schemaNames.Where(IsAllowed);
		}
	}
}
