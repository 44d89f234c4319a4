namespace Morph.Server.Sdk.Model
{
    /// <summary>What it takes to open a legacy (space password) session; no password for a space that has none.</summary>
    public class OpenLegacySessionRequest
    {
        public string SpaceName { get; set; }

        public string Password { get; set; }
    }
}
