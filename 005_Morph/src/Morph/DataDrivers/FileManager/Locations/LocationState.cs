namespace Morph.DataDrivers.FileManager.Locations
{
    /// <summary>
    /// Connection state of a location. Disconnected is left via ILocation.DismissDisconnectedState;
    /// DisconnectReason is only meaningful in that state.
    /// </summary>
    public enum LocationState
    {
        /// <summary>
        /// Location is known and established
        /// </summary>
        Connected,

        /// <summary>
        /// location is known but no established connection
        /// </summary>
        NotConnected,

        /// <summary>
        /// was connected/normal, but connection was lost
        /// </summary>
        Disconnected
    }
}
