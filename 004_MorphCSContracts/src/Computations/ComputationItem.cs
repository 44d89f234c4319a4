/*
 * Describes one computation run: its ids, display data, start time, space, event source, state,
 * status text and warning count, plus arrays of statuses, warnings and parameters. HydrateFrom
 * fills in only the blank fields from another item. CopyFrom overwrites fields, and Snapshot
 * builds a new item through CopyFrom including the arrays. FinishTimestamp is not stored; it is
 * derived from the current state.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Computations;

public class ComputationItem
{
	private string computationId;

	private string displayName;

	private string icon;

	private DateTime startTimestamp;

	private string spaceName;

	private ComputationItemEventSource eventSource;

	private ComputationStateBase state;

	private string statusText;

	private int totalWarnings;

	private string replacedComputationId;

	/// <summary>
	/// The arrays start empty rather than null. The setters still accept null, and HydrateFrom
	/// treats null the same as empty.
	/// </summary>
	private ComputationStatus[] statuses = Array.Empty<ComputationStatus>();

	private ComputationWarning[] warnings = Array.Empty<ComputationWarning>();

	private KeyValuePair<string, string>[] parameters = Array.Empty<KeyValuePair<string, string>>();

	public string ComputationId
	{
		get
		{
			return computationId;
		}
		set
		{
			computationId = value;
		}
	}

	public string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
		}
	}

	public string Icon
	{
		get
		{
			return icon;
		}
		set
		{
			icon = value;
		}
	}

	public DateTime StartTimestamp
	{
		get
		{
			return startTimestamp;
		}
		set
		{
			startTimestamp = value;
		}
	}

	public string SpaceName
	{
		get
		{
			return spaceName;
		}
		set
		{
			spaceName = value;
		}
	}

	public ComputationItemEventSource EventSource
	{
		get
		{
			return eventSource;
		}
		set
		{
			eventSource = value;
		}
	}

	public ComputationStateBase State
	{
		get
		{
			return state;
		}
		set
		{
			state = value;
		}
	}

	public string StatusText
	{
		get
		{
			return statusText;
		}
		set
		{
			statusText = value;
		}
	}

	public int TotalWarnings
	{
		get
		{
			return totalWarnings;
		}
		set
		{
			totalWarnings = value;
		}
	}

	public string ReplacedComputationId
	{
		get
		{
			return replacedComputationId;
		}
		set
		{
			replacedComputationId = value;
		}
	}

	/// <summary>
	/// Whitespace alone counts as a replacement id here, while HydrateFrom treats a whitespace id
	/// as blank and overwrites it.
	/// </summary>
	public bool IsReplacementItem => !string.IsNullOrEmpty(ReplacedComputationId);

	public ComputationStatus[] Statuses
	{
		get
		{
			return statuses;
		}
		set
		{
			statuses = value;
		}
	}

	public ComputationWarning[] Warnings
	{
		get
		{
			return warnings;
		}
		set
		{
			warnings = value;
		}
	}

	public KeyValuePair<string, string>[] Parameters
	{
		get
		{
			return parameters;
		}
		set
		{
			parameters = value;
		}
	}

	/// <summary>
	/// Merges by filling gaps: a field already set on this item is kept, and a blank one takes the
	/// source's value. A null source leaves the item unchanged, and the method returns this item so
	/// calls can be chained.
	/// </summary>
	public ComputationItem HydrateFrom(ComputationItem source)
	{
		if (source == null)
		{
			return this;
		}
		if (string.IsNullOrWhiteSpace(ComputationId))
		{
			ComputationId = source.ComputationId;
		}
		if (string.IsNullOrWhiteSpace(ReplacedComputationId))
		{
			ReplacedComputationId = source.ReplacedComputationId;
		}
		if (string.IsNullOrWhiteSpace(DisplayName))
		{
			DisplayName = source.DisplayName;
		}
		if (string.IsNullOrWhiteSpace(Icon))
		{
			Icon = source.Icon;
		}
		// default(DateTime) stands for "no start time yet".
		if (StartTimestamp == default(DateTime))
		{
			StartTimestamp = source.StartTimestamp;
		}
		if (string.IsNullOrWhiteSpace(SpaceName))
		{
			SpaceName = source.SpaceName;
		}
		// The event source is replaced only when this one is incomplete and the source's one is
		// complete, so an incomplete value never replaces another incomplete one.
		if (ComputationItemEventSource.IsIncomplete(EventSource) && !ComputationItemEventSource.IsIncomplete(source.EventSource))
		{
			EventSource = source.EventSource;
		}
		if (State == null)
		{
			State = source.State;
		}
		if (string.IsNullOrWhiteSpace(StatusText))
		{
			StatusText = source.StatusText;
		}
		// Zero is treated as missing, so a real count of zero is replaced by the source's count.
		if (TotalWarnings == 0)
		{
			TotalWarnings = source.TotalWarnings;
		}
		if (Statuses == null || Statuses.Length == 0)
		{
			// Null source arrays are replaced with empty ones, so after hydration the arrays are
			// not null.
			Statuses = source.Statuses ?? Array.Empty<ComputationStatus>();
		}
		if (Warnings == null || Warnings.Length == 0)
		{
			Warnings = source.Warnings ?? Array.Empty<ComputationWarning>();
		}
		if (Parameters == null || Parameters.Length == 0)
		{
			Parameters = source.Parameters ?? Array.Empty<KeyValuePair<string, string>>();
		}
		return this;
	}

	/// <summary>
	/// Assigns every listed field, nulls included. The arrays, EventSource and State are assigned
	/// by reference, so both items share them. Without hasExtendedInfo, the three arrays keep their
	/// current values.
	/// </summary>
	public void CopyFrom(ComputationItem other, bool hasExtendedInfo)
	{
		ComputationId = other.ComputationId;
		ReplacedComputationId = other.ReplacedComputationId;
		DisplayName = other.DisplayName;
		Icon = other.Icon;
		StartTimestamp = other.StartTimestamp;
		SpaceName = other.SpaceName;
		EventSource = other.EventSource;
		State = other.State;
		StatusText = other.StatusText;
		TotalWarnings = other.TotalWarnings;
		if (hasExtendedInfo)
		{
			Statuses = other.Statuses;
			Warnings = other.Warnings;
			Parameters = other.Parameters;
		}
	}

	public DateTime? FinishTimestamp
	{
		get
		{
			// Returns null when State is null or does not implement
			// IComputationStateWithFinishTime.
			if (State is IComputationStateWithFinishTime computationStateWithFinishTime)
			{
				return computationStateWithFinishTime.FinishTimestamp;
			}
			return null;
		}
	}

	/// <summary>
	/// The snapshot is a new object, but its arrays, event source and state are the same instances
	/// as this item's.
	/// </summary>
	public ComputationItem Snapshot()
	{
		ComputationItem computationItem = new ComputationItem();
		computationItem.CopyFrom(this, hasExtendedInfo: true);
		return computationItem;
	}
}
