/// <summary>
/// An empty command type, used as the item type of a job's linked-job collection.
/// </summary>
internal sealed class JobEntry : CommandBase
{
}
