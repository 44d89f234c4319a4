using Microsoft.AspNetCore.SignalR;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.SignalR;
using Morph.Server.WebConsole.DtoBuilders.SignalR;

namespace Morph.Server.WebConsole.Hubs
{
    /// <summary>
    /// The hub the server's notifications go out through (the client methods of
    /// <see cref="IClientMethodsContract"/>, sent to groups and connections by NotificationsService).
    /// A client may upgrade its connection with a features string such as
    /// "computations=UseCausalityId" and reads back what the server took.
    /// </summary>
    public class NotificationsHub : Hub<IClientMethodsContract>
    {
        public SignalRUpgradedResultDto Upgrade(string features)
        {
            var result = SignalRUpgradedFeatures.TryFromString(features);
            return result.IsOk
                ? SignalRUpgradedResultDtoBuilder.ToResultDto(result.ResultValue)
                : SignalRUpgradedResultDtoBuilder.BuildGeneralError(result.ErrorValue.Message);
        }
    }
}
