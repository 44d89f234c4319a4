using Morph.Server.FSLogic.Models.CustomApiServer;
using Xunit;

namespace Morph.Tests.Server;

// An endpoint name must leave its file path (measured on the temporary file the writer uses first)
// within 260 characters; an empty name is measured as the longest default name, "Endpoint (999)".
public class ApiEndpointFileNameTests
{
    [Fact]
    public void A_name_is_refused_past_the_path_limit_and_an_empty_name_needs_room_for_the_default()
    {
        var folder = "/" + new string('a', 200);
        var room = 260 - ApiEndpointFileHelper.GetTmpEndpointFilePath(folder, "1").Length;

        Assert.True(ApiEndpointFileHelper.ValidateEndpointName(folder, new string('n', room)).IsOk);
        var tooLong = Assert.IsType<ApiEndpointFileValidationResult.TotalLengthExceeded>(
            ApiEndpointFileHelper.ValidateEndpointName(folder, "  " + new string('n', room + 1) + "  "));
        Assert.Equal(room, tooLong.maxAllowedEndpointNameLength);

        Assert.True(ApiEndpointFileHelper.ValidateEndpointName(folder, "").IsOk);
        var crowded = "/" + new string('a', 240);
        Assert.IsType<ApiEndpointFileValidationResult.EmptyLengthExceeded>(ApiEndpointFileHelper.ValidateEndpointName(crowded, " "));
    }
}
