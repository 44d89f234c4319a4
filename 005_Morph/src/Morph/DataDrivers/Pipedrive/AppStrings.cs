namespace Morph.DataDrivers.Pipedrive
{
    /// <summary>
    /// The message texts the Pipedrive driver names (its resource class stands nowhere), each read off its member's name.
    /// </summary>
    internal static class AppStrings
    {
        public const string Pipedrive_ValidateConnection_ApiKey_is_blank = "The API key is blank.";
    }
}
