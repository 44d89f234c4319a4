/*
 * Reports how evaluating a project's result table ended, as one of three subtypes: skipped with no
 * data, success with the table as a string, or error with a message. A receiver tells the cases
 * apart by the concrete type that protobuf-net builds from the ProtoInclude tag. The abstract base
 * carries no fields.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
[ProtoInclude(100, typeof(Skipped))]
[ProtoInclude(101, typeof(Success))]
[ProtoInclude(102, typeof(Error))]
public abstract class ProjectResultTableEvaluationResultDto
{
    [ProtoContract] public sealed class Skipped : ProjectResultTableEvaluationResultDto
    {
    }

    [ProtoContract]
    public sealed class Success : ProjectResultTableEvaluationResultDto
    {
        [ProtoMember(1)] public string ResultTable { get; set; } = null!;
    }

    [ProtoContract]
    public sealed class Error : ProjectResultTableEvaluationResultDto
    {
        [ProtoMember(1)] public string ErrorMessage { get; set; } = null!;
    }
}
