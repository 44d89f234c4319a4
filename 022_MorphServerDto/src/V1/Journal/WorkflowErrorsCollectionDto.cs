namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Errors collection.
	/// </summary>
	public sealed class WorkflowErrorsCollectionDto : WorkflowPayloadCollectionDto< ErrorsCollectionItemDto >
	{
	}
}
