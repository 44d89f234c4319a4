/*
 * Settings a BridaRen client connects with, and the token pair held for a session. The options
 * constructor checks the optional timeout and retry count. When either is omitted, the defaults of
 * 120 seconds and 3 retries stay. Outside code cannot change the endpoint, timeout or retries,
 * because their setters are protected. AccessKey can still be set publicly after construction.
 */
using System;

namespace Morph.DataDrivers.BridaRen.Models
{
  public class BridaRenConnectionOptions
  {
    private Uri serverEndpoint;

    private TimeSpan timeout = TimeSpan.FromSeconds(120);

    private int retriesCount = 3;

    private string accessKey;

    public BridaRenConnectionOptions(
      Uri serverEndpoint,
      TimeSpan? timeout = null,
      int? retriesCount = null)
    {
      // Both checks run before any assignment, so a bad argument never leaves a partly set object.
      // For example, retriesCount 0 throws, while null keeps the default of 3.
      if (retriesCount.HasValue && retriesCount.Value <= 0)
        throw new ArgumentException("RetriesCount must be greater then 0", "retriesCount");

      if (timeout.HasValue && timeout.Value < TimeSpan.FromSeconds(1))
        throw new ArgumentException("RetriesCount must be greater then 1 second", "timeout");

      ServerEndpoint = serverEndpoint;

      if (timeout.HasValue)
        Timeout = timeout.Value;

      if (retriesCount.HasValue)
        RetriesCount = retriesCount.Value;
    }

    public Uri ServerEndpoint
    {
      get { return serverEndpoint; }
      protected set { serverEndpoint = value; }
    }

    public TimeSpan Timeout
    {
      get { return timeout; }
      protected set { timeout = value; }
    }

    public int RetriesCount
    {
      get { return retriesCount; }
      protected set { retriesCount = value; }
    }

    public string AccessKey
    {
      get { return accessKey; }
      set { accessKey = value; }
    }
  }

  /// <summary>
  /// Status of usage or purchase session on server
  /// </summary>
  public class BridaRenSession
  {
    /// <summary>
    /// The scheme and token of the Authorization header the client sends.
    /// </summary>
    public string TokenType { get; set; }

    public string AccessToken { get; set; }
  }
}
