using System.Data;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Database provider
/// </summary>
public interface IConfigurationsDbContext
{
    /// <summary>
    /// Opens a configurations scope; changes in it are kept only after Commit or CommitAsync.
    /// </summary>
    IConfigurationsDbScope CreateScope();
    /// <summary>
    /// Initializes container by ensuring all required tables exist
    /// </summary>
    void Init();

    /// <summary>
    /// Creates a new instance of <see cref="IDbConnection"/>
    /// </summary>
    IDbConnection CreateConnection();
}
