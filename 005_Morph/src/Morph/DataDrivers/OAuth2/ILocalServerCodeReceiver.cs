using System;
using System.Threading.Tasks;

namespace Morph.DataDrivers.OAuth2
{
    /// <summary>
    /// Receives the authorization code flow's redirect on a local address: the redirect URL is composed for a
    /// port and callback path, the listener is started, and each received callback is raised as an event.
    /// </summary>
    public interface ILocalServerCodeReceiver
    {
        event EventHandler<AuthorizeCodeFlowReceived> OnAuthorizeCodeFlowReceived;

        string ComposeRedirectUrl(int port, string callbackPath);

        Task StartAsync(string startUrl, int port, string callBackPath);

        Task ListenAsync();
    }
}
