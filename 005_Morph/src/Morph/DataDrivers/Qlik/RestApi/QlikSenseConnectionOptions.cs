using System;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Qlik.RestApi;

public class QlikSenseConnectionOptions {
    private Uri serverEndpoint;
    private TimeSpan timeout;
    private int retriesCount = 3;

    /// <summary>
    ///     Set required options
    /// </summary>
    /// <param name="serverEndpoint">The Qlik Sense endpoint. For example: https://sense.example/</param>
    /// <param name="timeout">
    ///     Mandatory Timeout parameter for all API call operations, If you set to big it will mean you need
    ///     more time to discover if transport is broken...
    /// </param>
    /// <param name="retriesCount">Default 3. Retries count.</param>
    public QlikSenseConnectionOptions(Uri serverEndpoint, TimeSpan timeout, int? retriesCount) {
        // Null keeps the default of 3; zero is rejected as well as negative values.
        if (retriesCount != null && retriesCount <= 0)
            throw new ArgumentException("retriesCount is negative value, Please leave as default value.", nameof(retriesCount));

        // The timeout must be strictly more than one second; exactly one second is rejected.
        if (timeout <= TimeSpan.FromSeconds(1))
            throw new ArgumentException("Please set timeout is representation for how long anyone will be waiting for API operations to be completed",
                nameof(timeout));

        // Normalised with a trailing slash so relative paths resolve against the whole endpoint
        // path.
        ServerEndpoint = NetworkUtil.MakeUriWithSlash(serverEndpoint);
        Timeout = timeout;
        if (retriesCount != null) RetriesCount = retriesCount.Value;
    }

    /// <summary>
    /// Setters are protected so the values checked in the constructor cannot be changed by callers.
    /// </summary>
    public Uri ServerEndpoint {
        get { return serverEndpoint; }
        protected set { serverEndpoint = value; }
    }

    public TimeSpan Timeout {
        get { return timeout; }
        protected set { timeout = value; }
    }

    public int RetriesCount {
        get { return retriesCount; }
        protected set { retriesCount = value; }
    }
}
