/*
 * An error description with its location, and a result type that has no members.
 */
using System.Numerics;

namespace Morph.Server.Dto.V1.WorkflowResults;

public class WorkflowErrorResultInfo {
    public string Description { get; set; }
    public string Location { get; set; }
}

public class WorkflowResultDto {
}
