namespace Morph.Server.Dto.V1.Journal;

/// <summary>
/// Snapshot of the journal staging buffer; Count is a long so it can go past int range.
/// </summary>
public class BufferedJournalEventsDto
{
	/// <summary>Number of events currently staged in the buffer.</summary>
	public long Count { get; set; }

	/// <summary>True when the buffer is non-empty and the server can start a move.</summary>
	public bool CanMove { get; set; }

	/// <summary>True while rows are being moved to the main table.</summary>
	public bool MoveInProgress { get; set; }
}
