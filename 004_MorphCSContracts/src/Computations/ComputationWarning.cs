/*
 * A warning message with an optional location and a timestamp. The message and location start as
 * empty strings.
 */
using System;

namespace Morph.CSContracts.Computations;

public class ComputationWarning
{
	private string message = string.Empty;

	private string location = string.Empty;

	private DateTime timestamp;

	public string Message
	{
		get
		{
			return message;
		}
		set
		{
			message = value;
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

	public DateTime Timestamp
	{
		get
		{
			return timestamp;
		}
		set
		{
			timestamp = value;
		}
	}

	/// <summary>
	/// The format matches ComputationErrorInfo, "message [location]". The timestamp is left out.
	/// </summary>
	public override string ToString()
	{
		string text = Message;
		if (!string.IsNullOrEmpty(Location))
		{
			text = text + " [" + Location + "]";
		}
		return text;
	}
}
