using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;

/// <summary>
/// A parser that parses nothing and records the item types it does not know.
/// </summary>
internal sealed class UnknownItemCollector : ParserBase
{
	/// <summary>
	/// The set is public and mutable, so callers can also add to it or clear it directly.
	/// </summary>
	public HashSet<string> unknownTypes = new HashSet<string>(12);

	/// <summary>
	/// Types listed here are never reported, even though this parser does not parse them.
	/// </summary>
	private HashSet<string> _knownTypes = new HashSet<string>()
	{
		ColumnsMetadataItem.ItemType,
		TableMetadataItem.ItemType,
		FileMetadataItem.ItemType,
		CustomMetadataItem.ItemType,
		DatasetItem.ItemType,
		EncryptedFieldItem.ItemType,
		StringResolver.Lookup(-1523391929),
	};

	/// <summary>Whether any unknown item type has been recorded.</summary>
	public bool HasUnknownTypes()
	{
		return unknownTypes.Count > 0;
	}

	/// <summary>Returns the recorded unknown item types.</summary>
	public string[] GetUnknownTypes()
	{
		return unknownTypes.ToArray();
	}

	public override bool CanParse(string itemType)
	{
		// Each type is only recorded here; returning false keeps this parser from ever being
		// chosen to parse.
		RecordUnknownType(itemType);
		return false;
	}

	/// <summary>Records <paramref name="itemType"/> if it is not a known item type.</summary>
	public void RecordUnknownType(string itemType)
	{
		if (!_knownTypes.Contains(itemType))
		{
			unknownTypes.Add(itemType);
		}
	}

	public override ItemBase Parse(BlockMetadata metadata, BinaryReader reader, CancellationToken cancellationToken)
	{
		// Parse is never expected to run because CanParse always returns false.
		return null;
	}
}
