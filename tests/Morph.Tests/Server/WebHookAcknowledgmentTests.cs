using System.Collections.Generic;
using Morph.FSContracts;
using Morph.Server.FSLogic.WebHooks;
using Morph.WebHook.ApiModels;
using Xunit;

namespace Morph.Tests.Server;

// The gateway reply to an acknowledgment: each message result is kept in order, with its kind, the gateway error
// text or an unknown code.
public class WebHookAcknowledgmentTests
{
    [Fact]
    public void Gateway_acknowledgment_results_map_to_their_kinds()
    {
        var reply = new MarkResponse
        {
            Data = new List<MarkResult>
            {
                new("m1", MarkResultEnum.SuccessAck),
                new("m2", MarkResultEnum.InternalServerError, "boom"),
                new("m3", (MarkResultEnum)7, "new code"),
            }
        };

        var items = AcknowledgeResultDtoMapper.MapFromDto(reply).Values;

        Assert.Equal(new[] { "m1", "m2", "m3" }, System.Array.ConvertAll(items, i => i.MessageId));
        Assert.True(items[0].AcknowledgmentResult.IsSuccessAck);
        Assert.Equal("boom", Assert.IsType<WebHookMessageAcknowledgmentResultType.InternalGatewayError>(items[1].AcknowledgmentResult).message);
        Assert.Equal(7, Assert.IsType<WebHookMessageAcknowledgmentResultType.UnknownGatewayMessageResult>(items[2].AcknowledgmentResult).code);
    }
}
