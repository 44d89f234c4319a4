namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a single user action event.
	/// </summary>
	public sealed class JournalUserActionItemDto : GenericEventItemDto
	{
	}
}
