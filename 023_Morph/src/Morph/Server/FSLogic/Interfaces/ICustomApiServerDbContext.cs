#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Database provider
/// </summary>
public interface ICustomApiServerDbContext
{
    /// <summary>
    /// Opens a scope for environments, storage versions and endpoint metrics; dispose it when done.
    /// </summary>
    ICustomApiServerDbScope CreateScope();

    /// <summary>
    /// Initializes container by ensuring all required tables exist
    /// </summary>
    void Init();

}
