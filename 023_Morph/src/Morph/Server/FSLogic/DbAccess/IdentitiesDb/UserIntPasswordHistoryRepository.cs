/*
 * Keeps a history of each user's password hashes in the main.UserIntPasswordHistory table. Each
 * public method holds the shared write lock for its whole body, so deletions and the new insert
 * never interleave with other holders of that lock. Rows are matched on the UserId column as a
 * string and ordered newest first by SetAt.
 */
using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb;

/// <summary>
/// Handles user int password history database operations.
/// </summary>
[Serializable]
public partial class UserIntPasswordHistoryRepository : IUserIntPasswordHistoryRepository
{
	internal ISyncReadWriteLock @lock;
	internal object             context;
	public void ClearHistoryForUser (UserId userId)
	{
		@lock.EnterWriteLock();
		
		try
		{
			// Selects every history row of the user. The query runs only when the loop enumerates
			// it, and each row is then marked for deletion.
			var rows =
				from history in ((ISqlDataContext) context).CreateEntities ("main.UserIntPasswordHistory")
				where history.GetColumn<string> ("UserId") == userId._id.ToString ()
				select history;
			foreach (var row in rows)
				row.Delete ();
		}
		finally
		{
			@lock.ExitWriteLock();
		}
	}

	public bool AddPassword (SetUserIntIdentityDbRequest request, int maxCountPerUser)
	{
		@lock.EnterWriteLock();
		
		try
		{
			// Keeps the newest maxCountPerUser - 1 entries and deletes the rest, leaving room for
			// the new one. With 5, four stay, so the user has five after the insert.
			var historyRows = getUserPasswordHistory (request.Id, maxCountPerUser - 1, Int32.MaxValue);
			foreach (var row in historyRows)
				row.Delete ();
			
			var whoDidThis = request.By;

			var dataContext = ((IWithDataContext) ((ISqlDataContext) context).CreateEntities ("main.UserIntPasswordHistory")).DataContext;
			var history     = dataContext.CreateEntity ("main.UserIntPasswordHistory");
			history._State = EntityState.Created;
			dataContext.SubmitChangedEntity (history);
			history.SetColumn<string> ("UserId",        request.Id._id.ToString ());
			history.SetColumn<string> ("SetByUserId",   whoDidThis._userId._id.ToString ());
			history.SetColumn<string> ("SetByUserName", whoDidThis._login._value);
			// SetAt holds Unix milliseconds and is the column the history is sorted on.
			history.SetColumn<long>   ("SetAt",         DateTimeUtil.ToUnixTimestampMilliseconds (request.At));
			history.SetColumn<string> ("PasswordHash",  request.PasswordHashBase64);
		
			return true;
		}
		finally
		{
			@lock.ExitWriteLock();
		}
	}

	public void ApplyMaxCountPerUser (int maxCountPerUser)
	{
		@lock.EnterWriteLock();
		
		try
		{
			removeOldestPasswords (maxCountPerUser);
		}
		finally
		{
			@lock.ExitWriteLock();
		}
	}
	
	/// <summary>
	/// Takes no lock itself, but its shown caller already holds the write lock. Returns a deferred
	/// query, newest first, after skipping skipCount rows.
	/// </summary>
	internal IQueryable<SqlEntity> getUserPasswordHistory (UserId userId, int skipCount, int takeCount)
	{
		return
			(from history in ((ISqlDataContext) context).CreateEntities ("main.UserIntPasswordHistory")
			 where history.GetColumn<string> ("UserId") == userId._id.ToString ()
			 orderby history.GetColumn<long> ("SetAt") descending
			 select history)
			.Skip (skipCount)
			.Take (takeCount);
	}
}
