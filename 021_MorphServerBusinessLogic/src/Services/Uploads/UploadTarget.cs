/*
 * Upload target, either a task or a web task, each identified by a string id.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

public abstract class UploadTarget
{
	public class Task : UploadTarget
	{
		public string TaskId { get; set; } = null;
	}

	public class WebTask : UploadTarget
	{
		public string WebTaskId { get; set; } = null;
	}
}
