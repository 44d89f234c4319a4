/*
 * A schedule variant with no fields beyond the base, tagged NoSchedule.
 */
namespace Morph.Server.Dto.V1.Tasks.Schedules
{
    public sealed class NoScheduleDto : ScheduleBaseDto
    {
        public NoScheduleDto()
        {
            ScheduleType = "NoSchedule";
        }
    }
}
