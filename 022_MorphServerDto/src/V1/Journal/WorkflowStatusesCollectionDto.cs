namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Statuses collection.
	/// </summary>
	public sealed class WorkflowStatusesCollectionDto : WorkflowPayloadCollectionDto<StatusesCollectionItemDto>
	{
	}
}
