/*
 * Task run-time limit modes; NoLimit is zero and thus the default.
 */
namespace Morph.Server.Dto.V1.Tasks.RunTimeLimit
{
    public enum TaskRunTimeLimitTypeDto
    {
        NoLimit = 0,
        CancelAfter = 1,
        FailAfter = 2
    }
}
