/*
 * Wraps a listener id string in a readonly struct that can be built only from a SignalR connection
 * id.
 */
namespace Morph.Server.BusinessLogic.Services.Boards;

public readonly struct BoardListenerId
{
    public string ListenerId { get; }

    private BoardListenerId(string listenerId)
    {
        ListenerId = listenerId;
    }

    public static BoardListenerId FromSignalRConnectionId(string connectionId) => new BoardListenerId(connectionId);

    public override string ToString() => ListenerId;
}
