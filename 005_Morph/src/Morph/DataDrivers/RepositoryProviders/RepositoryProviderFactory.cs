using System;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Creates instances of <see cref="RepositoryProviderBase"/>.
    /// </summary>
    public static class RepositoryProviderFactory
    {


        /// <summary>
        /// Creates instances of <see cref="FileRepositoryProvider"/>.
        /// </summary>
        /// <param name="repositoryFilePath">The file that the repository provider will use.</param>
        /// <returns><see cref="FileRepositoryProvider"/>.</returns>
        public static RepositoryProviderBase Create(string repositoryFilePath)
        {
            // Only the path is checked here; whether the file exists or can be read is left to
            // FileRepositoryProvider, so an empty string still gets through.
            if (repositoryFilePath == null)
            {
                throw new ArgumentNullException(nameof(repositoryFilePath));
            }

            return new FileRepositoryProvider(repositoryFilePath);
        }

        /// <summary>
        /// Creates instances of <see cref="ServerRepositoryProvider"/>.
        /// </summary>
        /// <param name="spaceIdentifier">A <see cref="ServerSpaceIdentifier"/>.</param>
        /// <param name="instance">A <see cref="ServerConnectionProvider"/>.</param>
        /// <returns><see cref="ServerRepositoryProvider"/>.</returns>
        public static RepositoryProviderBase Create(
            ServerSpaceIdentifier spaceIdentifier, 
            ServerConnectionProvider instance)
        {
            // Neither argument is checked here, so a null space identifier or connection provider
            // reaches the ServerRepositoryProvider constructor unchanged.
            return new ServerRepositoryProvider(spaceIdentifier, instance);
        }

        /// <summary>
        /// Creates a new <see cref="FileRepositoryProvider"/> without a repository file.
        /// </summary>
        /// <returns><see cref="FileRepositoryProvider"/>.</returns>
        public static FileRepositoryProvider BuildNewFileRepositoryProvider()
        {
            // Unlike Create(string), this returns the concrete type so callers can reach
            // file-specific members before a repository file is assigned.
            return new FileRepositoryProvider();
        }
    }
}
