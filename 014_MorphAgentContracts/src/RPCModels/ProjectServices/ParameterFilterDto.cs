/*
 * Chooses which parameters a details request returns: either all of them, or only the ones whose
 * names are listed.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
[ProtoInclude(100, typeof(AllParameters))]
[ProtoInclude(101, typeof(SpecifiedParameters))]
public abstract class ParameterFilterDto
{
    [ProtoContract]
    public sealed class AllParameters : ParameterFilterDto
    {
    }

    [ProtoContract]
    public sealed class SpecifiedParameters : ParameterFilterDto
    {
        /// <summary>
        /// Has no initializer, so Names stays null until it is set or received.
        /// </summary>
        [ProtoMember(1)] public string[] Names { get; set; }
    }
}
