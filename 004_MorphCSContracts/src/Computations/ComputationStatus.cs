/*
 * A single status message with a timestamp, as stored in ComputationItem.Statuses.
 */
using System;

namespace Morph.CSContracts.Computations;

public class ComputationStatus
{
	private string message;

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
}
