namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// How many spaces the server's licence allows (an F# union without fields).
    /// </summary>
    public enum SpacesLicensingMode
    {
        SingleDefaultSpaceOnly = 0,
        AnySpaceAllowed = 1
    }
}
