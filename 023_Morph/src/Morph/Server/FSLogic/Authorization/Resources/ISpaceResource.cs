namespace Morph.Server.FSLogic.Authorization.Resources;

/// <summary>
/// A resource that belongs to a space, as the files controllers hold the space resource they hand to the
/// authorization service.
/// </summary>
public interface ISpaceResource
{
}

public sealed partial class SpaceResource : ISpaceResource
{
}
