namespace Morph.Server.Sdk.Model
{
    /// <summary>What it takes to open a session on a password-protected space.</summary>
    public class OpenSessionRequest
    {
        public string SpaceName { get; set; }

        public string Password { get; set; }
    }
}
