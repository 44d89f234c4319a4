/*
 * Protobuf request carrying a distributed job id, a .dset file path, an optional custom analysis
 * view with its on/off flag, and a chart name.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class CreateChartDatasetRequestDto
    {
        [ProtoMember(1)]
        public Guid DistributedJobId { get; set; }

        [ProtoMember(2)]
        public string DsetFilePath { get; set; }

        [ProtoMember(3)]
        public bool UseCustomAnalysisView { get; set; }

        [ProtoMember(4)]
        public string CustomAnalysisView { get; set; }

        [ProtoMember(5)]
        public string ChartName { get; set; }
    }
}
