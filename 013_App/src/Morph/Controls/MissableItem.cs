namespace Morph.Controls;

/// <summary>
/// item that defines value and determines whether this value is missing
/// </summary>
internal class MissableItem
{
	/// <summary>
	/// gets or sets string to show instead of <see cref="Value"/>
	/// </summary>
	public string DisplayValue { get; set; } = string.Empty;

	/// <summary>
	/// initializes instance
	/// </summary>
	/// <param name="value">value</param>
	/// <param name="isMissing">flag indicating wheter specified <paramref name="value"/> is missing</param>
	public MissableItem(object value, bool isMissing = false)
	{
		Value = value;
		IsMissing = isMissing;
	}

	/// <summary>
	/// gets or sets value
	/// </summary>
	public object Value { get; set; }

	/// <summary>
	/// gets or sets flag indicating wheter specified <see cref="Value"/> is missing
	/// </summary>
	public bool IsMissing { get; set; }

	/// <summary>
	/// return full text of the item: null only when <see cref="DisplayValue"/> if null or empty and <see cref="Value"/> string representation is null
	/// </summary>
	public string FullText
	{
		get
		{
			// Value is used when DisplayValue is null or empty; a null Value then throws.
			var result = string.IsNullOrEmpty(DisplayValue) ? Value.ToString() : DisplayValue;
			if (IsMissing)
			{
				// Missing items have a marker appended to their text.
				result += StringTable.aau(-1182738675);
			}

			return result;
		}
	}

	/// <summary>
	/// calls <see cref="FullText"/>
	/// </summary>
	public override string ToString()
	{
		return FullText;
	}
}
