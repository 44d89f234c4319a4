namespace Morph.DataDrivers.Common.Azure
{
    /// <summary>
    /// Keys of the transient (not serialized) states a data connector holds for the Azure authenticators.
    /// </summary>
    public static class MutableStateHolderKeys
    {
        /// <summary>
        /// The short-lived access token kept by <see cref="MsalMutableStateBroker"/>.
        /// </summary>
        public const string AzureAccessTokenVolatileState = nameof(AzureAccessTokenVolatileState);
    }
}
