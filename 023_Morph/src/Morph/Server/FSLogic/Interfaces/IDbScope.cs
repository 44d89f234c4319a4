using System.Threading.Tasks;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Database access scope
/// </summary>
public interface IDbScope
{
    /// <summary>
    /// Confirms all changes made within the scope
    /// </summary>
    void Commit();

    /// <summary>
    /// Asynchronously confirms all changes made within the scope
    /// </summary>
    Task CommitAsync();


    /// <summary>
    /// Cancels all changes made within the scope
    /// </summary>
    void Rollback();
}
