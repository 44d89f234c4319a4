/*
 * Groups six configuration repositories over one shared SQL data context into a unit of work, so
 * changes made through any of them are saved or discarded together. The context is held as an
 * object and cast to ISqlDataContext each time it is used. Commit and CommitAsync submit all
 * pending changes while holding the write side of a reader-writer lock. Rollback and Dispose clear
 * pending changes without touching the lock. Explicit interface members forward to the same fields
 * and methods, so callers get the same behaviour through the class or through its interfaces.
 */
namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
  using System;
  using System.Threading.Tasks;
  using System.Diagnostics;
  using Microsoft.FSharp.Core;
  using FSharp.Data.Sql.Common;
  using Morph.Server.FSLogic.Interfaces;

  [Serializable]
  public class ConfigurationsDbScope : Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope, IDisposable
  {
    /// <summary>
    /// Reader-writer lock that only the commit methods take, so submitting changes waits for and
    /// excludes any other holder of this lock.
    /// </summary>
    internal Morph.Server.FSLogic.Interfaces.ISyncReadWriteLock @lock;
    /// <summary>
    /// Stored untyped; each use unboxes it to ISqlDataContext, which fails if it holds another
    /// type.
    /// </summary>
    internal object context;
    internal Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository dynamicLicenses;
    internal Morph.Server.FSLogic.Interfaces.IConfigurationsStorageVersionsRepository storageVersions;
    internal Morph.Server.FSLogic.Interfaces.IWebhookEndpointBindingsRepository webhookBindings;
    internal Morph.Server.FSLogic.Interfaces.IWebSpacesRepository webSpaces;
    internal Morph.Server.FSLogic.Interfaces.IWebTasksRepository webTasks;
    internal Morph.Server.FSLogic.Interfaces.IDynamicAdvancedSpaceLicenseAssignmentsRepository advancedSpaceLicenses;
    public Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository DynamicLicenseAssignmentsRepository
    {
      [DebuggerNonUserCode()]
      get => dynamicLicenses;
    }
    public Morph.Server.FSLogic.Interfaces.IConfigurationsStorageVersionsRepository StorageVersionsRepository
    {
      [DebuggerNonUserCode()]
      get => storageVersions;
    }
    public Morph.Server.FSLogic.Interfaces.IWebhookEndpointBindingsRepository WebhookEndpointBindingsRepository
    {
      [DebuggerNonUserCode()]
      get => webhookBindings;
    }
    public Morph.Server.FSLogic.Interfaces.IWebSpacesRepository WebSpacesRepository
    {
      [DebuggerNonUserCode()]
      get => webSpaces;
    }
    public Morph.Server.FSLogic.Interfaces.IWebTasksRepository WebTasksRepository
    {
      [DebuggerNonUserCode()]
      get => webTasks;
    }
    public Morph.Server.FSLogic.Interfaces.IDynamicAdvancedSpaceLicenseAssignmentsRepository DynamicAdvancedSpaceLicenseAssignmentsRepository
    {
      [DebuggerNonUserCode()]
      get => advancedSpaceLicenses;
    }
    public void Commit()
    {
      // The upgradeable read lock is taken first and the write lock inside it. The nested finally
      // blocks release them in reverse order, so both are freed even if submitting throws.
      @lock.EnterUpgradeableReadLock();
      try
      {

        @lock.EnterWriteLock();
        try
        {
          ISqlDataContext dataContext = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<ISqlDataContext>(context);
          // Sends every change queued on the shared context to the database in one call, whichever
          // of the six repositories made it.
          dataContext.SubmitPendingChanges();
        }
        finally
        {
          @lock.ExitWriteLock();
        }
      }
      finally
      {
        @lock.ExitUpgradeableReadLock();
      }
    }
    /// <summary>
    /// Runs the same synchronous submit as Commit and returns an already completed task, so the
    /// calling thread blocks until the write has finished.
    /// </summary>
    public Task CommitAsync()
    {
      @lock.EnterUpgradeableReadLock();
      try
      {

        @lock.EnterWriteLock();
        try
        {
          ISqlDataContext dataContext = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<ISqlDataContext>(context);
          dataContext.SubmitPendingChanges();
        }
        finally
        {
          @lock.ExitWriteLock();
        }
      }
      finally
      {
        @lock.ExitUpgradeableReadLock();
      }
      return Task.CompletedTask;
    }
    /// <summary>
    /// Discards changes queued on the shared context; unlike the commit methods, it takes no lock.
    /// </summary>
    public void Rollback()
    {
      ISqlDataContext dataContext = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<ISqlDataContext>(context);
      dataContext.ClearPendingChanges();
    }
    /// <summary>
    /// Disposing clears any changes not yet committed, so a scope disposed without Commit writes
    /// nothing.
    /// </summary>
    void IDisposable.Dispose()
    {
      ISqlDataContext dataContext = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<ISqlDataContext>(context);
      dataContext.ClearPendingChanges();
    }
    /// <summary>
    /// Explicit interface implementations return the same fields as the public properties above.
    /// </summary>
    Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.DynamicLicenseAssignmentsRepository
    {
      get => dynamicLicenses;
    }
    Morph.Server.FSLogic.Interfaces.IConfigurationsStorageVersionsRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.StorageVersionsRepository
    {
      get => storageVersions;
    }
    Morph.Server.FSLogic.Interfaces.IWebhookEndpointBindingsRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.WebhookEndpointBindingsRepository
    {
      get => webhookBindings;
    }
    Morph.Server.FSLogic.Interfaces.IDynamicAdvancedSpaceLicenseAssignmentsRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.DynamicAdvancedSpaceLicenseAssignmentsRepository
    {
      get => advancedSpaceLicenses;
    }
    Morph.Server.FSLogic.Interfaces.IWebSpacesRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.WebSpacesRepository
    {
      get => webSpaces;
    }
    Morph.Server.FSLogic.Interfaces.IWebTasksRepository Morph.Server.FSLogic.Interfaces.IConfigurationsDbScope.WebTasksRepository
    {
      get => webTasks;
    }
    /// <summary>
    /// Forwards to the public Commit, so the lock handling lives in one place.
    /// </summary>
    void Morph.Server.FSLogic.Interfaces.IDbScope.Commit()
    {
      ConfigurationsDbScope scope = this;
      scope.Commit();

    }
    Task Morph.Server.FSLogic.Interfaces.IDbScope.CommitAsync()
    {
      ConfigurationsDbScope scope = this;
      return scope.CommitAsync();
    }
    /// <summary>
    /// Clears pending changes directly, with the same effect as the public Rollback.
    /// </summary>
    void Morph.Server.FSLogic.Interfaces.IDbScope.Rollback()
    {
      ISqlDataContext dataContext = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<ISqlDataContext>(context);
      dataContext.ClearPendingChanges();
    }
  }
}
