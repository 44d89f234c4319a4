namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// OnlyIfNewer is the first value, so it is the default.
    /// </summary>
    public enum UpdateStrategy
    {
        OnlyIfNewer,
        Force,
        // Written whatever its date, and the caller's token is kept (a sign-in that replaces the stored token)
        Replace
    }
}
