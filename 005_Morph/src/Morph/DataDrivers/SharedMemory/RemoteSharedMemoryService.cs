/*
 * Carries shared-memory operations (remember, recall, forget, list, increment, recall-list) from
 * the local contract over to a remote server API. Each public method awaits a connection from the
 * injected factory and then calls the matching ApiClient method with that connection's session and
 * space name. The spaceName argument is not read; the space always comes from the connection.
 * Values cross the boundary through ToServerValue and ToCell. Server failures are translated by
 * matching message text, or by unwrapping FSharpResult errors into plain exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model.SharedMemory;
using Morph.FSContracts;
using OverwriteBehavior = Morph.CSContracts.MutableStateProvider.OverwriteBehavior;
using SharedMemoryListRecord = Morph.CSContracts.MutableStates.SharedMemoryListRecord;

namespace Morph.DataDrivers.SharedMemory
{
  public class RemoteSharedMemoryService : ISharedMemoryShim
  {
    /// <summary>
    /// Invoked with the caller's token once per public call, after argument checks, to get the
    /// connection for that operation.
    /// </summary>
    private readonly ServerSpaceConnectionFactory _connectionFactory;

    public RemoteSharedMemoryService(ServerSpaceConnectionFactory connectionFactory)
    {
      _connectionFactory = connectionFactory ?? throw new ArgumentNullException("connectionFactory");
    }

    /// <summary>
    /// A null request is rejected before any connection is requested; otherwise the request's
    /// fields are passed to the key-based overload.
    /// </summary>
    public async Task<Cell> Remember(FSharpOption<string> spaceName, ShareMemoryRememberRequest request, CancellationToken token)
    {
      if (request == null)
        throw new ArgumentNullException("request");
      return await Remember(spaceName, request.Key, request.Value, request.OverwriteBehavior, token);
    }

    public async Task<Cell> Remember(FSharpOption<string> spaceName, string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token)
    {
      if (key == null)
        throw new ArgumentNullException("key");

      // The connection is fetched before the value is converted, so an unsupported Cell type
      // throws only after the factory has run.
      IServerConnection connection = await _connectionFactory(token);
      SharedMemoryValue serverValue = ToServerValue(value);
      Morph.Server.Sdk.Model.SharedMemory.OverwriteBehavior serverBehavior;
      // Maps local modes to server modes one to one: Overwrite becomes Upsert, ThrowIfExists
      // becomes FailIfKeyExists, and IgnoreIfExists becomes IgnoreIfKeyExists. Any other enum
      // value throws before the server is contacted.
      switch (overwriteBehavior)
      {
        case OverwriteBehavior.Overwrite:
          serverBehavior = Morph.Server.Sdk.Model.SharedMemory.OverwriteBehavior.Upsert;
          break;
        case OverwriteBehavior.ThrowIfExists:
          serverBehavior = Morph.Server.Sdk.Model.SharedMemory.OverwriteBehavior.FailIfKeyExists;
          break;
        case OverwriteBehavior.IgnoreIfExists:
          serverBehavior = Morph.Server.Sdk.Model.SharedMemory.OverwriteBehavior.IgnoreIfKeyExists;
          break;
        default:
          throw new ArgumentOutOfRangeException("overwriteBehavior", overwriteBehavior, null);
      }

      try
      {
        SharedMemoryValue result = await connection.ApiClient.SharedMemoryRemember(connection.ApiSession, connection.SpaceName, key, serverValue, serverBehavior, token);
        return ToCell(result);
      }
      catch (MorphClientGeneralException ex) when (ex.Message.Contains("already exists") && overwriteBehavior == OverwriteBehavior.ThrowIfExists)
      {
        // A duplicate key is detected only by a case-sensitive "already exists" in the message,
        // and only when the caller asked for ThrowIfExists. Every other client exception
        // propagates unchanged.
        throw new KeyAlreadyExistsException();
      }
    }

    public async Task<Cell> Recall(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
    {
      if (key == null)
        throw new ArgumentNullException("key");

      IServerConnection connection = await _connectionFactory(token);
      try
      {
        SharedMemoryValue result = await connection.ApiClient.SharedMemoryRecall(connection.ApiSession, connection.SpaceName, key, token);
        return ToCell(result);
      }
      catch (MorphClientGeneralException ex) when (ex.Message.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
      {
        // The "not found" match is case-insensitive. When failIfMissing is false, a missing key
        // yields an Error cell rather than an exception; for key a, the text is Key "a" not found.
        if (failIfMissing)
          throw new MissingKeyException();
        return Cell.NewError("Key \"" + key + "\" not found");
      }
    }

    public async Task<long> Forget(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
    {
      if (key == null)
        throw new ArgumentNullException("key");

      IServerConnection connection = await _connectionFactory(token);
      // The server reports how many entries it removed, and zero is read as a missing key. The
      // count is widened to long on return.
      int removed = await connection.ApiClient.SharedMemoryForget(connection.ApiSession, connection.SpaceName, key, token);
      if (removed == 0 && failIfMissing)
        throw new MissingKeyException();
      return removed;
    }

    public async Task<List<SharedMemoryListRecord>> List(FSharpOption<string> spaceName, string keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0)
    {
      // A null prefix is sent as an empty prefix.
      keyPrefix = keyPrefix ?? string.Empty;
      IServerConnection connection = await _connectionFactory(token);
      List<SharedMemoryListRecord> records = new List<SharedMemoryListRecord>();

      // Respect caller offset/maxCount, and keep fetching all pages for this space when maxCount is not set.
      // When maxCount is specified, stop after maxCount records total.
      int currentOffset = offset;
      int remaining = maxCount;
      while (true)
      {
        // Pages hold at most 100 items. With maxCount 250, the loop requests 100, 100 and then 50,
        // and remaining goes 250, 150, 50, 0 before it stops. A maxCount of zero or less means no
        // limit, so every request asks for 100.
        int pageSize = (maxCount > 0) ? Math.Min(100, remaining) : 100;
        SharedMemoryListResponse response = await connection.ApiClient.SharedMemoryList(connection.ApiSession, connection.SpaceName, keyPrefix, currentOffset, pageSize, token);
        // A null response or item list ends the loop and returns whatever records were already
        // gathered.
        if (response?.Items == null)
          break;

        List<SharedMemoryListRecord> items = response.Items.Select(x => new SharedMemoryListRecord(x.Key, ToCell(x.Value), x.Author, x.Modified)).ToList();
        records.AddRange(items);
        bool hasMore = response.HasMore;
        // The offset moves by the items actually received rather than by pageSize, so a short page
        // does not skip records.
        currentOffset += items.Count;
        if (maxCount > 0)
        {
          remaining -= items.Count;
          if (remaining <= 0)
            break;
        }
        // Stopping on an empty page prevents an endless loop if HasMore stays true. Cancellation
        // ends paging quietly and returns partial results instead of throwing.
        if (items.Count == 0 || !hasMore || token.IsCancellationRequested)
          break;
      }
      return records;
    }

    public async Task<Cell> Increment(FSharpOption<string> spaceName, string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
    {
      if (key == null)
        throw new ArgumentNullException("key");

      IServerConnection connection = await _connectionFactory(token);
      // The remote interface currently supports numeric increments.
      Cell.Number number = value as Cell.Number;
      // Text, Boolean, Error and Nothing cells are rejected here, before any server call.
      if (number == null)
        throw new InvalidOperationException("Remote shared memory increment currently supports numeric values only.");

      decimal amount = number.Item;
      FSharpResult<Cell, Exception> result = await connection.ApiClient.SharedMemoryIncrement(connection.ApiSession, connection.SpaceName, key, amount, missingKeyBehavior, token);
      // The server error is reduced to its message in a new general Exception, and the original
      // exception is not attached as an inner exception.
      if (result.IsError)
        throw new Exception("Remote SharedMemoryIncrement failed: " + result.ErrorValue.Message);
      return result.ResultValue;
    }

    public async Task<List<SharedMemoryListRecord>> RecallList(FSharpOption<string> spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken token)
    {
      if (keys == null)
        throw new ArgumentNullException("keys");

      IServerConnection connection = await _connectionFactory(token);
      // The keys and the not-found option are passed through as given. The server's records are
      // returned without conversion.
      FSharpResult<List<SharedMemoryListRecord>, Exception> result = await connection.ApiClient.SharedMemoryRecallList(connection.ApiSession, connection.SpaceName, keys, keyNotFoundOption, token);
      if (result.IsError)
        throw new Exception("Remote SharedMemoryRecallList failed: " + result.ErrorValue.Message);
      return result.ResultValue;
    }

    /// <summary>
    /// Nothing is checked first through IsNothing. The remaining cases map each Cell case to the
    /// server case of the same name. A null cell falls to the default branch and throws
    /// ArgumentException.
    /// </summary>
    private static SharedMemoryValue ToServerValue(Cell a)
    {
      if (a != null && a.IsNothing)
        return SharedMemoryValue.NewNothing();

      switch (a)
      {
        case Cell.Text text:
          return SharedMemoryValue.NewText(text.Item);
        case Cell.Number number:
          return SharedMemoryValue.NewNumber(number.Item);
        case Cell.Boolean boolean:
          return SharedMemoryValue.NewBoolean(boolean.Item);
        case Cell.Error error:
          return SharedMemoryValue.NewError(error.Item);
        default:
          throw new ArgumentException("Unsupported shared memory value type: " + a);
      }
    }

    /// <summary>
    /// This is the inverse of ToServerValue. An Error value's Message becomes the error cell's
    /// text, and a null value or unknown case throws ArgumentException.
    /// </summary>
    private static Cell ToCell(SharedMemoryValue a)
    {
      if (a is SharedMemoryValue.Nothing)
        return Cell.Nothing;

      switch (a)
      {
        case SharedMemoryValue.Text text:
          return Cell.NewText(text.Value);
        case SharedMemoryValue.Number number:
          return Cell.NewNumber(number.Value);
        case SharedMemoryValue.Boolean boolean:
          return Cell.NewBoolean(boolean.Value);
        case SharedMemoryValue.Error error:
          return Cell.NewError(error.Message);
        default:
          throw new ArgumentException("Unsupported shared memory value type: " + a?.GetType());
      }
    }
  }
}
