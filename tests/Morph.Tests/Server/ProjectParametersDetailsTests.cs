using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server;

// The server describes a project's parameters to the web console (the agent's MorphProjectAgentProvider, then
// MorphProjectDetailsDtoBuilder): a check box parameter saved checked is offered checked, so a task started with the
// offered values keeps it on.
public class ProjectParametersDetailsTests
{
    [Fact]
    public async Task A_checked_check_box_parameter_is_offered_checked()
    {
        var project = new Project();
        project.StartModule.Parameters.Add(new CheckBoxParameter("Send", "Enabled"));
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);

            var details = await new MorphProjectAgentProvider().GetProjectDetailsAsync(path, null, ParameterFilter.IncludeAll);

            var dto = (MorphParameterDto.Checkbox)MorphProjectDetailsDtoBuilder.ToDto(details.AssignableParameters.Single());
            Assert.True(dto.Value);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // A check box sent with no value arrives with none, not with the initializer's false.
    [Fact]
    public void A_check_box_sent_with_no_value_arrives_with_none()
    {
        var stream = new MemoryStream();
        ProtoBuf.Serializer.Serialize<MorphParameterDto>(stream, new MorphParameterDto.Checkbox { Name = "Send", Value = null });
        stream.Position = 0;

        var received = (MorphParameterDto.Checkbox)ProtoBuf.Serializer.Deserialize<MorphParameterDto>(stream);

        Assert.Equal("Send", received.Name);
        Assert.Null(received.Value);
    }
}
