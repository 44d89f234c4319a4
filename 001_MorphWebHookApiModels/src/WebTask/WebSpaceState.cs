namespace Morph.WebHook.ApiModels.WebTask
{
    /// <summary>
    /// Deactivated is a high bit value, kept apart from the active states.
    /// </summary>
    public enum WebSpaceState
    {
        None = 0,
        Active = 1,
        Deactivated = 0x010000,
        // The name the server's web space mappers give the active state.
        Enabled = Active
    }
}
