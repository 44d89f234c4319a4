using System.Linq;
using FSharp.Data.Sql.Common;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb;

public partial class UserIntPasswordHistoryRepository
{
	public UserIntPasswordHistoryRepository(ISyncReadWriteLock @lock, object context)
	{
		this.@lock = @lock;
		this.context = context;
	}

	/// <summary>The user's latest passwords, newest first, at most maxCountPerUser.</summary>
	public IntPasswordHistoryEntity[] GetPasswordHistory(UserId userId, int maxCountPerUser)
	{
		@lock.EnterReadLock();
		try
		{
			return getUserPasswordHistory(userId, 0, maxCountPerUser).AsEnumerable()
				.Select(x => new IntPasswordHistoryEntity(UserId.FromString(x.GetColumn<string>("UserId")), x.GetColumn<string>("PasswordHash"),
					DateTimeUtil.FromUnixTimestampMilliseconds(x.GetColumn<long>("SetAt"))))
				.ToArray();
		}
		finally
		{
			@lock.ExitReadLock();
		}
	}

	/// <summary>Drops, for every user, the passwords past the newest maxCountPerUser.</summary>
	internal void removeOldestPasswords(int maxCountPerUser)
	{
		var rows = ((ISqlDataContext)context).CreateEntities("main.UserIntPasswordHistory").AsEnumerable()
			.GroupBy(x => x.GetColumn<string>("UserId"))
			.SelectMany(g => g.OrderByDescending(x => x.GetColumn<long>("SetAt")).Skip(maxCountPerUser))
			.ToArray();
		foreach (var row in rows)
			row.Delete();
	}
}
