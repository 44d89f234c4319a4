namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Warnings collection.
	/// </summary>
	public sealed class WorkflowWarningsCollectionDto : WorkflowPayloadCollectionDto< WarningsCollectionItemDto >
	{
	}
}
