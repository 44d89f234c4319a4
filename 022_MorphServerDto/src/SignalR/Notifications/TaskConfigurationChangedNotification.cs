/*
 * SignalR notification payload carrying a space name and a changed task configuration.
 */
using Morph.Server.Dto.V1.Tasks;

namespace Morph.Server.Dto.SignalR.Notifications;

public sealed class TaskConfigurationChangedNotification
{	
	public string SpaceName { get; set; }
	
	public TaskConfigurationDto Task { get; set; }
}
