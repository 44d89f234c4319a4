using Microsoft.FSharp.Core;
using Morph.Engine.Email;
using Morph.Engine.Email.Interfaces;
using Ply;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Represents a service for accessing and managing folder names of a provider.
/// </summary>
internal abstract class FolderProviderBase<TFolder> : IProviderFolderNamesService, IFoldersService<TFolder>
{
  /// <summary>
  /// Retrieves a list of all available folders and subfolders.
  /// </summary>
  /// <param name="ct">The cancellation token.</param>
  /// <returns>A task that represents the asynchronous operation. The task result contains a list of folders.</returns>
  public abstract Task<IList<TFolder>> GetAllFolders(CancellationToken ct);

  /// <summary>
  /// Gets all the folder names asynchronously.
  /// </summary>
  /// <param name="ct">The cancellation token.</param>
  public abstract Task<IList<string>> GetAllFolderNames(
  CancellationToken ct);

  /// <summary>
  /// Returns a task that represents the asynchronous operation to get the inbox folder.
  /// </summary>
  /// <param name="ct">The cancellation token.</param>
  public abstract Task<TFolder> GetInboxFolder(CancellationToken ct);

  /// <summary>
  /// Finds a folder by its name, if it exists.
  /// </summary>
  /// <param name="ct">The cancellation token.</param>
  /// <param name="name">The folder name.</param>
  public abstract Task<FSharpOption<TFolder>> FindFolderByName(
  CancellationToken ct,
  string name);

  /// <summary>
  /// The lookup runs as a Ply computation that is started as a task, so any failure in the closure
  /// shows up as a faulted task rather than a direct throw.
  /// </summary>
  internal Task<TFolder> ResolveFolderByName(CancellationToken ct, string name)
  {
    return TplPrimitives.runAsTask<TFolder>(new FolderLookup.FolderFetchClosure<TFolder>(this, ct, name));
  }

  internal Task<TFolder> ResolveFolderByDefinition(CancellationToken ct, EmailFolderDefinition definition)
  {
    return TplPrimitives.runAsTask<TFolder>(new FolderLookup.FolderDefinitionThunk<TFolder>(this, ct, definition));
  }

  /// <summary>
  /// The existence check is built on the provider's own folder lookups through the closure, so
  /// subclasses only supply the abstract members.
  /// </summary>
  internal Task<bool> CheckFolderExists(CancellationToken ct, string name)
  {
    return TplPrimitives.runAsTask<bool>(new FolderLookup.FolderExistsThunk<TFolder>(this, ct, name));
  }

  /// <summary>
  /// The interface members are implemented explicitly and forward to the public abstract or
  /// internal members. Subclasses change behaviour through those members, not through the
  /// interfaces.
  /// </summary>
  Task<IList<TFolder>> IFoldersService<TFolder>.GetAllFolders(CancellationToken ct)
  {
    return this.GetAllFolders(ct);
  }

  Task<TFolder> IFoldersService<TFolder>.GetInboxFolder(CancellationToken ct)
  {
    return this.GetInboxFolder(ct);
  }

  Task<FSharpOption<TFolder>> IFoldersService<TFolder>.FindFolderByName(CancellationToken ct, string name)
  {
    return this.FindFolderByName(ct, name);
  }

  /// <summary>
  /// By-name lookup through the interface goes through the resolving closure rather than
  /// FindFolderByName, so it returns a folder instead of an option.
  /// </summary>
  Task<TFolder> IFoldersService<TFolder>.GetFolderByName(CancellationToken ct, string name)
  {
    return this.ResolveFolderByName(ct, name);
  }

  Task<TFolder> IFoldersService<TFolder>.GetFolderByDefinition(
  CancellationToken ct,
  EmailFolderDefinition definition)
  {
    return this.ResolveFolderByDefinition(ct, definition);
  }

  Task<IList<string>> IProviderFolderNamesService.GetAllFolderNames(
  CancellationToken ct)
  {
    return this.GetAllFolderNames(ct);
  }

  /// <summary>
  /// The interface's IsFolderExists is answered by CheckFolderExists.
  /// </summary>
  Task<bool> IProviderFolderNamesService.IsFolderExists(CancellationToken ct, string name)
  {
    return this.CheckFolderExists(ct, name);
  }
}
