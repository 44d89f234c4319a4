namespace Morph.Server.Dto.V1.Tasks.RunTimeLimit;

public enum TaskRunTimeLimitMeasurementDto
{
    None,
    Seconds,
    Minutes,
    Hours
}
