namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Controls which parts of the Server UI should be rendered when editing a connector.
/// </summary>
public enum ConnectorEditorMode
{
    /// <summary>
    /// FullConnector is zero, the default mode.
    /// </summary>
    FullConnector = 0,

    CapsuleOnly = 1,

    ReadOnly = 2,
}
