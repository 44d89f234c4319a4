namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// OnlyIfNewer is the first value, so it is the default.
    /// </summary>
    public enum UpdateStrategy
    {
        OnlyIfNewer,
        Force
    }
}
