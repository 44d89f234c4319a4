namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Defines how to create a new repository when a new space is created.
    /// </summary>
    public enum SpaceCreationRepositorySourceTypeDto
    {
        /// <summary>
        /// If 'UseFromDefaultSpace' is selected, the space will use the repository of the default space for its own projects.
        /// </summary>
        UseFromDefaultSpace = 0,

        /// <summary>
        /// If 'CreateNew' is selected, an independent repository will be created for the space.
        /// </summary>
        CreateNew = 1,

        /// <summary>
        /// The names the spaces controller matches: a space on the repository of the default space, and one with
        /// a repository of its own.
        /// </summary>
        Empty = UseFromDefaultSpace,
        New = CreateNew
    }
}
