using System;
using System.Collections.Generic;
using Morph.DataDrivers;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// Dictionary adds that refuse to overwrite an existing key and treat blank values specially.
/// </summary>
internal static class DictionaryAddExtensions
{
	/// <summary>
	/// Adds <paramref name="key"/> → <paramref name="value"/> only when the value is non-blank.
	/// Throws if the dictionary already contains the key.
	/// </summary>
	public static void AddIfValueNotEmpty(this IDictionary<string, string> d, string key, string value)
	{
		if (d == null)
		{
			throw new ArgumentNullException(DataDriversConstants.Argument_DictIsNull);
		}

		if (TextExtensions.IsBlank(key))
		{
			throw new ArgumentNullException(DataDriversConstants.Argument_KeyCannotBeNullOrBlank);
		}

		// A blank value is silently ignored, and the duplicate-key check is skipped in that case
		// too.
		if (TextExtensions.IsNotBlank(value))
		{
			if (d.ContainsKey(key))
			{
				throw new InvalidOperationException(DataDriversConstants.Error_DictionaryContainsKey + key);
			}

			d.Add(key, value);
		}
	}

	/// <summary>
	/// Adds <paramref name="key"/> → <paramref name="value"/> when the value is non-blank or
	/// <paramref name="allowEmpty"/> is true; throws when an empty value is supplied without
	/// <paramref name="allowEmpty"/>. Throws when the key already exists.
	/// </summary>
	public static void AddAllowingEmpty(this IDictionary<string, string> d, string key, string value, bool allowEmpty)
	{
		if (d == null)
		{
			throw new ArgumentNullException(DataDriversConstants.Argument_DictIsNull);
		}

		if (TextExtensions.IsBlank(key))
		{
			throw new ArgumentNullException(DataDriversConstants.Argument_KeyCannotBeNullOrBlank);
		}

		// Unlike AddIfValueNotEmpty, a duplicate key throws even when the value is blank.
		if (d.ContainsKey(key))
		{
			throw new InvalidOperationException(DataDriversConstants.Error_DictionaryContainsKey + key);
		}

		if (TextExtensions.IsNotBlank(value) || allowEmpty)
		{
			d.Add(key, value);
		}
		else
		{
			// The key is passed as the parameter name so the message identifies which entry was
			// blank.
			throw new ArgumentException(DataDriversConstants.Error_ValueCannotBeNullOrBlank, key);
		}
	}
}
