namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public enum DbColumnDataTypeDto
{
    UNKNOWN,
    TEXT,
    INTEGER,
    FLOAT,
    BOOLEAN,
    DATE_ONLY,
    DATE_TIME
}
