/*
 * List of web tasks. Values starts as an empty array, not null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTasksListDto
{
    public WebTaskDto[] Values { get; set; } = [];
}
