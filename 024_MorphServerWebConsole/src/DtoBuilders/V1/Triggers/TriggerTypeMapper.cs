/*
 * Finds the notification source type for a trigger type by asking the factory for that type's
 * mapper, so an unregistered trigger type throws NotSupportedException.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public class TriggerTypeMapper
{
    private readonly TriggerMapperFactory _mapperFactory;

    public TriggerTypeMapper(TriggerMapperFactory mapperFactory)
    {
        _mapperFactory = mapperFactory;
    }

    public NotificationSourceType ToNotificationSourceType(TriggerTypeDto triggerTypeDto)
    {
        return _mapperFactory.GetMapperForTriggerType(triggerTypeDto).GetNotificationSourceType();
    }
}
