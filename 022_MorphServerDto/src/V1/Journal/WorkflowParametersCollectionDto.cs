namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Parameters collection data.
	/// </summary>
	public sealed class WorkflowParametersCollectionDto : WorkflowPayloadCollectionDto< ParametersCollectionItemDto >
	{
	}
}
