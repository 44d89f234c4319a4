/*
 * Reads and writes rows of the UserIntIdentities table through Dapper on a SQLite connection.
 * Every statement runs inside the transaction passed to the constructor. Single-user methods first
 * load the stored row with tryFindByUserId. Writes build a new UserIntIdentityRow, pass it through
 * withSignature using the key from signatureKey, and then issue an UPDATE or an INSERT. Reads turn
 * rows into IntIdentityEntity values with mappers built from the same key. Identities are keyed by
 * the subject user's id converted to a string.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Data.SQLite;
using Dapper;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using AuthorizationStateMachines;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using static Morph.Server.FSLogic.DbAccess.IdentitiesDb.UserIntIdentityMapper;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb;

[Serializable]
public partial class UserIntIdentitiesRepository(
	SQLiteConnection connection,
	SQLiteTransaction transaction,
	IDbSignatureKeyConfiguration dbSignatureKeyConfiguration)
	: Interfaces.IUserIntIdentitiesRepository
{
	/// <summary>
	/// Connection and transaction belong to the caller: no method here opens, commits or rolls back
	/// either one.
	/// </summary>
	internal SQLiteTransaction transaction=transaction;
	internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration=dbSignatureKeyConfiguration;
	internal SQLiteConnection connection=connection;

	public IntIdentityEntity SetUserIntIdentity(
		SetUserIntIdentityDbRequest request)
	{
		UserIntIdentitiesRepository userIntIdentitiesRepository = this;
		// The key is read once and used both to check the stored row and to sign the row about to
		// be written.
		byte[] signatureKey = userIntIdentitiesRepository.signatureKey();
		UserName login = request.Writer._login;
		UserId userId = request.Writer._userId;
		string id = request.SubjectUser._id.ToString();
		// PasswordSetOn is stored as Unix milliseconds in LastPasswordSet.
		long totalMilliseconds=DateTimeUtil.ToUnixTimestampMilliseconds(request.PasswordSetOn);
		FSharpOption<UserIntIdentityRow> row = userIntIdentitiesRepository
										   .tryFindByUserId(request.SubjectUser);
		// Any stored row is passed through failIfSignatureMismatch before its values are carried
		// into the new row.
		FSharpOption<UserIntIdentityRow> item = row == null ? (FSharpOption<UserIntIdentityRow>) null : FSharpOption<UserIntIdentityRow>.Some(failIfSignatureMismatch(signatureKey, row.Value));
		// A blank row is used for a first password. Only UserId is set, so the new row gets null
		// sign-in history, null notes and a null previous signature.
		UserIntIdentityRow identityRecord=new UserIntIdentityRow(id, null, 0L, null, null, null, null, null, null, null, (string) null, (string) null);


		UserIntIdentityRow userIntIdentityRow1 = item == null ? identityRecord : item.Value;
		byte[] signatureKey1 = signatureKey;
		UserIntIdentityRow userIntIdentityRow2 = userIntIdentityRow1;
		// A new document revision id is generated on every password set.
		string docVersion = Models.DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id))._id.ToString();
		string passwordHash = request.PasswordHash;
		FSharpOption<long> lastPasswordSet = FSharpOption<long>.Some(totalMilliseconds);
		string str1 = userId._id.ToString();
		FSharpOption<string> setByUserId = FSharpOption<string>.Some(str1);
		string str2 = login._value;
		FSharpOption<string> setByUserName = FSharpOption<string>.Some(str2);
		FSharpOption<long> accountLockoutTime = (FSharpOption<long>) null;
		// Sets a new password hash and who set it, resets BadLogonCount to 0 and clears
		// AccountLockoutTime. Sign-in history and notes are carried over. Example: a row with 5
		// bad logons and a lockout comes out with 0 and no lockout.
		UserIntIdentityRow identityRecord1 = new UserIntIdentityRow(userIntIdentityRow2.UserId, passwordHash, 0L, lastPasswordSet, setByUserId, setByUserName, accountLockoutTime, userIntIdentityRow1.lastSigninValue, userIntIdentityRow1.lastFailedSigninAttemptValue, userIntIdentityRow1.notesValue, userIntIdentityRow1.signatureValue, docVersion);
		// The row written and returned is the one produced by withSignature, not identityRecord1.
		UserIntIdentityRow dbRow = withSignature(signatureKey1, identityRecord1);
		// The UPDATE leaves LastSignin, LastFailedSigninAttempt and Notes as stored. The INSERT
		// writes all twelve columns from dbRow.
		if (item != null)
		  connection.Execute("UPDATE UserIntIdentities\r\n                 SET DocumentRev = @DocumentRev, PasswordHash = @PasswordHash,\r\n                     LastPasswordSet = @LastPasswordSet, LastPasswordSetByUserId = @LastPasswordSetByUserId,\r\n                     LastPasswordSetByUserName = @LastPasswordSetByUserName, BadLogonCount = @BadLogonCount,\r\n                     AccountLockoutTime = @AccountLockoutTime, Signature = @Signature\r\n                 WHERE UserId = @UserId", (object) dbRow, transaction);
		else
			connection.Execute("INSERT INTO UserIntIdentities (UserId, PasswordHash, BadLogonCount, LastPasswordSet, LastPasswordSetByUserId,\r\n                                                LastPasswordSetByUserName, AccountLockoutTime, LastSignin,\r\n                                                LastFailedSigninAttempt, Notes, Signature, DocumentRev)\r\n                 VALUES (@UserId, @PasswordHash, @BadLogonCount, @LastPasswordSet, @LastPasswordSetByUserId,\r\n                         @LastPasswordSetByUserName, @AccountLockoutTime, @LastSignin,\r\n                         @LastFailedSigninAttempt, @Notes, @Signature, @DocumentRev)", (object) dbRow, transaction);
		return UserIntIdentityMapper.mapEntity(signatureKey1, dbRow);
	}

	public void UpdateSigninCounters(
		UpdateSigninCountersDbRequest request)
	{
		UserIntIdentitiesRepository userIntIdentitiesRepository = this;
		byte[] signatureKey = userIntIdentitiesRepository.signatureKey();
		FSharpOption<UserIntIdentityRow> row = userIntIdentitiesRepository
										   .tryFindByUserId(request.SubjectUser);
		FSharpOption<UserIntIdentityRow> item = row == null ? (FSharpOption<UserIntIdentityRow>) null : FSharpOption<UserIntIdentityRow>.Some(failIfSignatureMismatch(signatureKey, row.Value));
		// With no stored row the counters are dropped silently, and no row is inserted.
		if (item == null)
			return;
		UserIntIdentityRow userIntIdentityRow1 = item.Value;
		byte[] signatureKey1 = signatureKey;
		UserIntIdentityRow userIntIdentityRow2 = userIntIdentityRow1;
		long badLogonCount = request.BadLogonCount;
		FSharpOption<long> totalMilliseconds1;
		// Each nullable DateTime in the request becomes Unix milliseconds, and a null becomes
		// None.
		if (request.LastFailedSignin == null)
		{
			totalMilliseconds1 = null;
		}
		else
		{
			DateTime dateTime = request.LastFailedSignin.Value;
			totalMilliseconds1 = FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(dateTime));
		}
		FSharpOption<long> lastFailedSignin = totalMilliseconds1;
		string userId = userIntIdentityRow2.UserId;
		string passwordHash = userIntIdentityRow2.passwordHashValue;
		long badLogonCount1 = badLogonCount;
		FSharpOption<long> lastPasswordSet = userIntIdentityRow2.lastPasswordSetValue;
		FSharpOption<string> setByUserId = userIntIdentityRow2.lastPasswordSetByUserIdValue;
		FSharpOption<string> setByUserName = userIntIdentityRow2.lastPasswordSetByUserNameValue;
		FSharpOption<long> totalMilliseconds2;
		if (request.AccountLockoutUntil == null)
		{
			totalMilliseconds2 = null;
		}
		else
		{
			DateTime dateTime = request.AccountLockoutUntil.Value;
			totalMilliseconds2 = FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(dateTime));
		}
		FSharpOption<long> lockoutUntil = totalMilliseconds2;
		FSharpOption<long> totalMilliseconds3;
		if (request.LastSigninOn == null)
		{
			totalMilliseconds3 = null;
		}
		else
		{
			DateTime dateTime = request.LastSigninOn.Value;
			totalMilliseconds3 = FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(dateTime));
		}
		FSharpOption<long> lastSignIn = totalMilliseconds3;
		FSharpOption<long> lastFailedSignin1 = lastFailedSignin;
		FSharpOption<long> lockoutUntil1 = lockoutUntil;
		FSharpOption<long> lastSignIn1 = lastSignIn;
		FSharpOption<string> notes = userIntIdentityRow2.notesValue;
		string signature = userIntIdentityRow2.signatureValue;
		string documentVersion = userIntIdentityRow2.documentRevValue;
		// Password fields, notes and DocumentRev are kept from the stored row, so, unlike
		// SetUserIntIdentity, this does not create a new revision.
		UserIntIdentityRow identityRecord = new UserIntIdentityRow(userId, passwordHash, badLogonCount1, lastPasswordSet, setByUserId, setByUserName, lockoutUntil1, lastSignIn1, lastFailedSignin1, notes, signature, documentVersion);
		UserIntIdentityRow dbRow = withSignature(signatureKey1, identityRecord);
		// Only the sign-in counters, lockout time and Signature are written.
		connection.Execute("UPDATE UserIntIdentities\r\n                 SET BadLogonCount = @BadLogonCount, LastFailedSigninAttempt = @LastFailedSigninAttempt,\r\n                     AccountLockoutTime = @AccountLockoutTime, LastSignin = @LastSignin,\r\n                     Signature = @Signature\r\n                 WHERE UserId = @UserId", (object) dbRow, transaction);
	}

	public FSharpOption<IntIdentityEntity> GetLocalIdentity(
		UserId userId)
	{
		UserIntIdentitiesRepository userIntIdentitiesRepository = this;
		FSharpOption<UserIntIdentityRow> fsharpOption = userIntIdentitiesRepository.tryFindByUserId(userId);
		// A missing row gives None, and a found row is turned into an entity by
		// ValidatedUserIdentityMapper.
		FSharpFunc<UserIntIdentityRow, IntIdentityEntity> fsharpFunc = new UserIdentityMappers.ValidatedUserIdentityMapper(userIntIdentitiesRepository.signatureKey());
		return fsharpOption == null ? (FSharpOption<IntIdentityEntity>) null : FSharpOption<IntIdentityEntity>.Some(fsharpFunc.Invoke(fsharpOption.Value));
	}

	public IntIdentityEntity[] GetUsersIntIdentity(UserId[] userIds)
	{
		UserIntIdentitiesRepository identitiesRepository = this;
		byte[] signatureKey = identitiesRepository.signatureKey();
		FSharpFunc<UserIntIdentityRow, IntIdentityEntity> mapper = new UserIdentityMappers.UserIdentityMapper(signatureKey);
		// Dapper expands the array for IN @UserIds. Results follow database order, and ids with no
		// row are simply absent.
		string[] ids = userIds.Select(u => u._id.ToString()).ToArray();
		return ArrayModule.OfSeq(SeqModule.Map(mapper, connection.Query<UserIntIdentityRow>("SELECT * FROM UserIntIdentities WHERE UserId IN @UserIds", (object) new UserIdsParameter<string[]>(ids), transaction)));
	}

	public FSharpOption<IntIdentityEntity> DeleteUserIntIdentity(
		DeleteUserIntIdentityDbRequest request)
	{
		UserIntIdentitiesRepository userIntIdentitiesRepository = this;
		// A missing row returns None without running the DELETE.
		FSharpOption<UserIntIdentityRow> userIdRepositoryRow = userIntIdentitiesRepository.tryFindByUserId(request.SubjectUser);
		if (userIdRepositoryRow == null)
			return (FSharpOption<IntIdentityEntity>) null;
		UserIntIdentityRow userIdRepositoryRow1 = userIdRepositoryRow.Value;
		byte[] key = userIntIdentitiesRepository.signatureKey();
		connection.Execute("DELETE FROM UserIntIdentities WHERE UserId = @UserId", (object) new UserIdParameter<string>(request.SubjectUser._id.ToString()), transaction);
		// The returned entity is built from the row read before the delete, and its signature is
		// not checked here.
		return FSharpOption<IntIdentityEntity>.Some(UserIntIdentityMapper.mapEntity(key, userIdRepositoryRow1));
	}

	internal FSharpOption<UserIntIdentityRow> tryFindByUserId(
		UserId id)
	{
		// QuerySingleOrDefault returns null when no row matches, which becomes None. It throws if
		// more than one row shares the UserId.
		UserIntIdentityRow userIntIdentityRow = connection.QuerySingleOrDefault<UserIntIdentityRow>("SELECT * FROM UserIntIdentities WHERE UserId = @UserId", (object) new UserIdParameter<string>(((object) id._id).ToString()), transaction);
		return object.ReferenceEquals((object) userIntIdentityRow, (object) null) ? (FSharpOption<UserIntIdentityRow>) null : FSharpOption<UserIntIdentityRow>.Some(userIntIdentityRow);
	}
}
