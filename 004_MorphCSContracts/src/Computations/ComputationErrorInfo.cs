
/*
 * Holds a computation error: a description plus an optional location. Both start as empty strings.
 */
namespace Morph.CSContracts.Computations;

public class ComputationErrorInfo
{
	private string description = string.Empty;

	private string location = string.Empty;

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value;
		}
	}

	public string Location
	{
		get
		{
			return location;
		}
		set
		{
			location = value;
		}
	}

	/// <summary>
	/// " [location]" is added only when Location is not empty. For example, "Bad value" with
	/// location "Step 2" gives "Bad value [Step 2]", and with no location gives just "Bad value".
	/// </summary>
	public override string ToString()
	{
		string text = Description;
		if (!string.IsNullOrEmpty(Location))
		{
			text = text + " [" + Location + "]";
		}
		return text;
	}
}
