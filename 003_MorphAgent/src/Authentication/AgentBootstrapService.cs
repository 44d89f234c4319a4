/*
 * Obtains the agent's session once at startup: it reads a one-time code from standard input,
 * exchanges it with the dispatcher's auth RPC together with the agent instance id, and stores the
 * resulting token in the session provider. Most failures are logged and retried up to thirty
 * times, a second apart. An Unauthenticated reply stops at once, and cancellation inside the loop
 * propagates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.AgentAuth;
using Morph.CSContracts.Logging;
using Grpc.Core;

namespace Morph.Agent.Authentication;

public class AgentBootstrapService : IAgentBootstrapService
{
    /// <summary>
    /// Pause between failed attempts; with MaxRetries at 30, the loop waits at most 29 times, about
    /// 29 seconds plus call time.
    /// </summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

    private readonly IAgentSessionProvider _sessionProvider;
    private readonly IDispatcherRPCServicesProxyPool _proxyPool;
    private readonly Guid _agentInstanceId;

    private const int MaxRetries = 30;

    public AgentBootstrapService(
        IAgentSessionProvider sessionProvider,
        IDispatcherRPCServicesProxyPool proxyPool,
        IOptions<AgentStartupParameters> startupParams)
    {
        _sessionProvider = sessionProvider ?? throw new ArgumentNullException(nameof(sessionProvider));
        _proxyPool = proxyPool ?? throw new ArgumentNullException(nameof(proxyPool));
        // The id is read once here, and the same id is sent on every attempt.
        _agentInstanceId = startupParams.Value.AgentInstanceId;
    }

    /// <inheritdoc />
    public async Task<bool> ExchangeBootstrapAsync(CancellationToken cancellationToken = default)
    {
        string bootstrapCode;
        try
        {
            // Any failure or cancellation while reading ends the exchange with false rather than
            // an exception.
            bootstrapCode = await Console.In.ReadLineAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Loggers.Agent.Error(ex, "Failed to read bootstrap OTP from stdin");
            return false;
        }

        // A null line (end of input) or a whitespace-only line is rejected before any network
        // call.
        if (string.IsNullOrWhiteSpace(bootstrapCode))
        {
            Loggers.Agent.Error("Bootstrap OTP is empty");
            return false;
        }

        for (var attempt = 1; attempt <= MaxRetries; attempt++)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                Loggers.Agent.Debug("Attempting bootstrap exchange, attempt {Attempt}/{MaxRetries}", attempt, MaxRetries);

                // The proxy is fetched anew on every attempt.
                var client = _proxyPool.Get<IAgentAuthRpcController>();
                var response = await client.ExchangeOtpForSession(new AgentAuthRequestDto
                {
                    AgentId = _agentInstanceId,
                    BootstrapCode = bootstrapCode
                }).ConfigureAwait(false);
                // An unparsable token is not fatal: the loop logs a warning and retries with the
                // same code.
                if (SessionToken.TryFromHexString(response.SessionToken, out var sessionToken))
                {
                    _sessionProvider.SetSession(sessionToken);
                    Loggers.Agent.Information("Bootstrap exchange successful, agent authenticated");
                    return true;
                }

                Loggers.Agent.Warning("Bootstrap exchange returned empty or invalid session token");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated)
            {
                // Unauthenticated returns false at once, so no further attempts are made with this
                // code.
                Loggers.Agent.Error(ex, "Bootstrap exchange failed - invalid or expired bootstrap code");
                return false;
            }
            catch (Exception ex)
            {
                Loggers.Agent.Warning(ex, "Bootstrap exchange attempt {Attempt} failed: {Message}", attempt, ex.Message);
            }

            // There is no delay after the final attempt, so failure is reported immediately.
            if (attempt < MaxRetries)
            {
                await Task.Delay(RetryDelay, cancellationToken).ConfigureAwait(false);
            }
        }

        Loggers.Agent.Error("Bootstrap exchange failed after {MaxRetries} attempts", MaxRetries);
        return false;
    }
}
