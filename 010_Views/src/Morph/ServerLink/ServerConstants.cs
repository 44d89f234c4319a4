namespace Morph.ServerLink;

/// <summary>
/// The words the server link editors name a server space by in their messages.
/// </summary>
internal static class ServerConstants
{
    public const string SPACE_WORD = "space";

    public const string SPACE_WORD_PLURAL = "spaces";
}
