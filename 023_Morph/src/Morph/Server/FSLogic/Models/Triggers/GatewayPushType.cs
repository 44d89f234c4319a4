namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The kind of gateway push trigger (an F# union without fields); each kind has its own handler and configuration.
    /// </summary>
    public enum GatewayPushType
    {
        DropboxPush = 0,
        SharePointPush = 1,
        SharePointListPush = 2
    }
}
