namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Holds the current server settings and saves every change to the settings file.
    /// </summary>
    public partial interface ISettingsManager
    {
        IServerSettings CurrentSettings { get; }

        /// <summary>
        /// Null or empty names clear the stored image.
        /// </summary>
        void SetUserHomePageLogo(string fileName, string contentType);

        void SetUserHomePageHero(string fileName, string contentType);
    }
}
