/*
 * Names the target of an upload: an enum picks the kind of consumer, and string properties hold
 * identifiers for those targets.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public class UploadConsumerDefinition
{
	public ConsumerTypes TargetType { get; set; }
	public string TaskId { get; set; }
	public string WebSpaceId { get; set; }
	public string WebTaskId { get; set; }
	public string CatalogEntityId { get; set; }

	public enum ConsumerTypes { Task, WebTask, CatalogItem }
}
