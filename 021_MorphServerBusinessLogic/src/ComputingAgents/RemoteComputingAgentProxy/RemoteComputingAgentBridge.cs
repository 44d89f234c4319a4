/*
 * Controls the life of one worker process that runs under a configured run-as account, either by
 * launching the worker executable or, in attach mode, by adopting the current process.
 * SetStartContext must be called first. StartProcess or AttachExisting then moves the status from
 * NeverStarted through ProcessStarting to Initializing, and ChangeStateToRunning promotes it to
 * Running. WaitUntilCompleteAndStop and the process Exited event then drive it to Stopping,
 * Stopped or Failed. A launched worker receives its identifiers and logging options on the command
 * line and a one-time bootstrap code on standard input.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.AgentSdk.Util;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

/// <summary>
/// Transport for remote WCF agent implementation
/// </summary>
[SupportedOSPlatform("windows")]
public class RemoteComputingAgentBridge : 
    AgentBridgeBase,
    IComputingAgent, 
    ICanManageAgent
{
    /// <summary>
    /// Worker executable name, resolved against the application directory when launching.
    /// </summary>
    private static readonly string MorphAgentEXE = "Morph.Server.Worker.exe";
    
    public Guid RunAsAccountId { get; }
    /// <summary>
    /// Account the worker runs as; it stays empty until CreateAgentProcess sets it from the Windows
    /// credentials or the service account.
    /// </summary>
    public string WindowsAccount { get; private set; } = "";

    /// <summary>
    /// Falls back to UNKNOWN until a start call has loaded run-as settings that are not null.
    /// </summary>
    public override string DisplayName => settingsRef.Match(
        x => x.FullVisibleName,
        () => "UNKNOWN"
    );
    
    /// <summary>
    /// Stays None until StartProcess or AttachExisting copies the context's run-as settings.
    /// </summary>
    private Microsoft.FSharp.Core.FSharpOption<RunAsAccountSettingsBase> settingsRef = Microsoft.FSharp.Core.FSharpOption<RunAsAccountSettingsBase>.None;

    private readonly IAgentsRPCServicesProxyPool _servicesProxyPool;
    /// <summary>
    /// Set by SetStartContext. A context of any type other than RemoteAgentStartContext is stored
    /// as null, so the start calls then report that no context was set.
    /// </summary>
    private AgentStartingContextBase? _context;
    private readonly IServerLogger serverLogger;
    private readonly IServiceAccountResolver _serviceAccountResolver;
    private readonly ISystemPathResolver _applicationPathMappingService;
    private readonly ISettingsManager _serverSettings;
    private readonly IServerFeaturesService _serverFeaturesService;
    private readonly IRemoteRemoteAgentsSessionManager _remoteRemoteAgentsSessionManager;
    /// <summary>
    /// Bootstrap code created in CreateAgentProcess and sent by StartProcess, which clears it
    /// whether or not sending succeeded.
    /// </summary>
    private string? _pendingBootstrapOtp;

    public RemoteComputingAgentBridge(Guid runAsAccountId,
        Guid agentInstanceId, 
        IServerLogger serverLogger,
        IAgentFileSystem fileSystem, 
        IAgentManagement agentManagement,
        IRunSessionsClient runSessionsClient,
        IMorphProjectServices morphProjectServices,
        IAgentRpcServices rpcServices,
        IServiceAccountResolver serviceAccountResolver,
        ISystemPathResolver applicationPathMappingService,
        ISettingsManager serverSettings,
        IServerFeaturesService serverFeaturesService,
        IDriveMappingManager driveMappingManager,
        IRemoteRemoteAgentsSessionManager remoteRemoteAgentsSessionManager,
        IAgentsRPCServicesProxyPool servicesProxyPool
        ) 
        : base(agentInstanceId, fileSystem, agentManagement, runSessionsClient, 
            morphProjectServices, rpcServices, driveMappingManager, serverLogger)
    {
        RunAsAccountId = runAsAccountId;
        
        this.serverLogger = serverLogger ?? throw new ArgumentNullException(nameof(serverLogger));
        _serviceAccountResolver = serviceAccountResolver;
        _applicationPathMappingService = applicationPathMappingService;
        _serverSettings = serverSettings;
        _serverFeaturesService = serverFeaturesService;
        _remoteRemoteAgentsSessionManager = remoteRemoteAgentsSessionManager;
        // Only the logger and proxy pool are null-checked; the other services are stored as given.
        _servicesProxyPool = servicesProxyPool ?? throw new ArgumentNullException(nameof(servicesProxyPool));
    }

    /// <summary>
    /// Adopts the current process as the worker instead of launching one. It acts only from
    /// NeverStarted; in any other status it returns without change.
    /// </summary>
    public void AttachExisting()
    {
        if (_context == null)
        {
            throw new Exception("Agent context was not set");
        }
        
        if (_context is RemoteAgentStartContext ractx)
        {
            if (Status is AgentStatus.NeverStarted)
            {
                settingsRef = OptionExt.SomeIfNotNull(ractx.RunAsAccountSettings);
                serverLogger.LogInfo($"Worker '{DisplayName}' waiting to auto attach");
                // Entering ProcessStarting before the license check means a license failure still
                // ends in Failed through the catch below.
                ChangeStatus(new AgentStatus.ProcessStarting());

                try
                {
                    if (!_serverFeaturesService.IsFeatureLicensed(ServerFeature.RunAsAccounts))
                    {
                        throw new AgentLicenseException($"Multiple accounts are not supported by your license.");
                    }

                    // attaching self as worker
                    var proc = Process.GetCurrentProcess();
                    // The Initializing status holds the current process, which is why every kill
                    // path checks IsCurrentProcess.
                    ChangeStatus(new AgentStatus.Initializing(proc, new AgentProcessMetrics(proc)));
                }
                catch (Exception ex)
                {
                    // License failures log only the message; any other error is logged with the
                    // exception.
                    if (ex is AgentLicenseException)
                    {
                        serverLogger.LogError($"Worker '{DisplayName}' process start failed");
                        serverLogger.LogError(ex.Message);
                    }
                    else
                    {
                        serverLogger.LogException(ex, $"Worker '{DisplayName}' process start failed");
                    }
                    ChangeStatus(new AgentStatus.Failed(ex));
                }
            }
        }
        else
        {
            throw new NotSupportedException("Worker context has wrong type");
        }
    }

    /// <summary>
    /// Launches the worker under the run-as account and leaves it Initializing. Like AttachExisting
    /// it acts only from NeverStarted. A failure after the context checks ends in Failed rather
    /// than being thrown.
    /// </summary>
    public void StartProcess()
    {
        if (_context == null)
        {
            throw new Exception("Agent context was not set");
        }
        
        if (_context is RemoteAgentStartContext ractx)
        {
            if (Status is AgentStatus.NeverStarted)
            {
                settingsRef = OptionExt.SomeIfNotNull(ractx.RunAsAccountSettings);
                
                serverLogger.LogInfo($"Worker '{DisplayName}' starting");
                ChangeStatus(new AgentStatus.ProcessStarting());
                try
                {
                    if (!_serverFeaturesService.IsFeatureLicensed(ServerFeature.RunAsAccounts))
                    {
                        throw new AgentLicenseException($"Multiple accounts are not supported by your license.");
                    }
                    
                    // Fire-and-forget watchdog: after ten minutes it fails the agent only if it is
                    // still Initializing, so a worker that never reports ready gets killed.
                    var _ = Task.Delay(TimeSpan.FromMinutes(10)).ContinueWith(_ =>
                    {
                        FailIfAgentStillStarting();
                    });
                    
                    // CreateAgentProcess also produces the bootstrap code, so it must run before
                    // the check below.
                    var proc = CreateAgentProcess(ractx);
                    proc.Start();
                    if (_pendingBootstrapOtp != null)
                    {
                        try
                        {
                            // The code goes out as one line on redirected standard input, which is
                            // closed right after so the worker sees end of input.
                            proc.StandardInput.WriteLine(_pendingBootstrapOtp);
                            proc.StandardInput.Close();
                        }
                        catch (Exception)
                        {
                            // If sending fails, the half-started worker is killed, detached and
                            // disposed. The rethrow then reaches the outer catch, which marks the
                            // agent Failed.
                            try
                            {
                                proc.Kill();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                            Cleanup(proc);
                            throw;
                        }
                        finally
                        {
                            _pendingBootstrapOtp = null;
                        }
                    }
                    serverLogger.LogInfo($"Worker '{DisplayName}' process started. waiting for initializing.");
                    // Initializing lasts until ChangeStateToRunning, FailWithException, the
                    // watchdog or the process exit moves it on.
                    ChangeStatus(new AgentStatus.Initializing(proc, new AgentProcessMetrics(proc)));
                }
                catch (Exception ex)
                {
                    if (ex is AgentLicenseException)
                    {
                        serverLogger.LogError($"Worker '{DisplayName}' process start failed");
                        serverLogger.LogError(ex.Message);
                    }
                    else
                    {
                        serverLogger.LogException(ex, $"Worker '{DisplayName}' process start failed");
                    }
                    ChangeStatus(new AgentStatus.Failed(ex));
                }
            }
        }
        else
        {
            throw new NotSupportedException("Worker context has wrong type");
        }
    }

    /// <summary>
    /// Runs from the watchdog continuation, so every exception is swallowed. Statuses other than
    /// Initializing are left alone.
    /// </summary>
    public override void FailIfAgentStillStarting()
    {
        try
        {
            if (_status is AgentStatus.Initializing i)
            {
                TryKillWorkerButNotSelf(i.Process);
                ChangeStatus(new AgentStatus.Failed(new Exception("Worker initialization failed within timeout")));
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
    
    /// <summary>
    /// Exited handler: a process ending while Running or Initializing is a failure, and one ending
    /// during Stopping completes the stop. In any other status the event is ignored.
    /// </summary>
    private void Process_Exited(object? sender, EventArgs e)
    {
        try
        {
            switch (_status)
            {
                case AgentStatus.Running r:
                    Cleanup(r.Process);
                    ChangeStatus(new AgentStatus.Failed(new Exception("Worker process suddenly stopped")));
                    break;
                case AgentStatus.Initializing i:
                    Cleanup(i.Process);
                    ChangeStatus(new AgentStatus.Failed(new Exception("Worker process suddenly stopped")));
                    break;
                case AgentStatus.Stopping s:
                    Cleanup(s.Process);
                    ChangeStatus(new AgentStatus.Stopped());
                    break;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Detaches the Exited handler, then releases the process handle.
    /// </summary>
    private void Cleanup(Process process)
    {
        process.Exited -= Process_Exited;
        process.Dispose();
    }
    
    /// <summary>
    /// userAccount should be of domain\username, username@domain or username
    /// </summary>
    private static (string, string) ExtractCreds(string userAccount)
    {
        if (userAccount == null)
        {
            throw new ArgumentNullException(nameof(userAccount));
        }

        if (userAccount.Contains('@'))
        {
            var tokens = userAccount.Split('@', StringSplitOptions.None);
            return (tokens[1], tokens[0]);
        }
        else if (userAccount.Contains('\\'))
        {
            var tokens = userAccount.Split('\\', StringSplitOptions.None);
            return (tokens[0], tokens[1]);
        }
        else
        {
            return (null, userAccount);
        }
    }

    /// <summary>
    /// Wraps a value in double quotes for a Windows command line. Each quote gets a backslash, with
    /// the backslashes before it doubled, and trailing backslashes are doubled so they do not
    /// escape the closing quote. For example, a"b becomes "a\"b" and C:\dir\ becomes "C:\dir\\".
    /// Null becomes an empty quoted string.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        var escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
        escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return $"\"{escaped}\"";
    }

    /// <summary>
    /// Builds the worker process without starting it: run-as identity, command line, working
    /// directory and Exited subscription. It also creates the bootstrap code that StartProcess
    /// sends.
    /// </summary>
    protected virtual Process CreateAgentProcess(RemoteAgentStartContext remoteAgentStartContext)
    {
        if (remoteAgentStartContext == null)
        {
            throw new ArgumentNullException(nameof(remoteAgentStartContext));
        }
        if (remoteAgentStartContext.AccountCredentials == null)
        {
            throw new ArgumentNullException(nameof(RemoteAgentStartContext.AccountCredentials));
        }
        
        var proc = new Process();
        
        // Windows credentials make the worker run as that account, after granting it access to the
        // window station and desktop. Otherwise no user is set, so the worker inherits this
        // process's identity, and the service account name is recorded.
        if (remoteAgentStartContext.AccountCredentials is RunAsAccountCredentials.WindowsAccountCredentials windowsCredentials)
        {
            // windows account info
            WindowsAccount = windowsCredentials.c.UserAccount;
            
            // windows account creds
            var (domain, account) = ExtractCreds(windowsCredentials.c.UserAccount);

            // prepare window station for running as different account
            Win32PlatformRunUtil.GrantAccessToWindowStationAndDesktop(domain, account);
            
            // set run as account
            proc.StartInfo.UserName = account;
            proc.StartInfo.Domain = domain;
            proc.StartInfo.Password = windowsCredentials.c.SecurePassword;
        }
        else
        {
            // windows account info
            WindowsAccount = _serviceAccountResolver.ServiceAccountName;
        }
        
        // prepare command line for start Worker.exe
        var cliArgs = new System.Collections.Generic.Dictionary<string, string>()
        {
            { "AgentInstanceId", remoteAgentStartContext.AgentInstanceId.ToString("D") }
            ,{ "AgentDispatcherId", remoteAgentStartContext.DispatcherId.ToString("D") }
            ,{ "ServerInstanceId", remoteAgentStartContext.ServerInstanceId.ToString("D") }
            ,{ "agentname", QuoteArgument(DisplayName) }
        };
        // Optional logging options are added only when set in the current server settings. The
        // timestamp uses the round-trip "O" format, and scopes are joined with semicolons.
        if (_serverSettings.CurrentSettings.LoggingSettings.AgentWcfForwardingEnabled)
        {
            cliArgs["logWcf"] = "true";
        }
        if (_serverSettings.CurrentSettings.LoggingSettings.LogLevelOverride.HasValue)
        {
            cliArgs["logLevel"] = _serverSettings.CurrentSettings.LoggingSettings.LogLevelOverride.Value.ToString();
        }
        if (_serverSettings.CurrentSettings.LoggingSettings.LogLevelOverrideTill.HasValue)
        {
            cliArgs["logLevelTill"] = _serverSettings.CurrentSettings.LoggingSettings.LogLevelOverrideTill.Value.ToString("O");
        }
        if (_serverSettings.CurrentSettings.LoggingSettings.FilterScopes.Any())
        {
            cliArgs["logScopes"] = string.Join(";", _serverSettings.CurrentSettings.LoggingSettings.FilterScopes);
        }
        using var currentWindowsIdentity = WindowsIdentity.GetCurrent();
        // The SID of the identity this process runs as, or an empty string if it has none.
        cliArgs["DispatcherSid"] = currentWindowsIdentity.User?.Value ?? "";

        // Create one-time bootstrap credentials before worker start.
        _pendingBootstrapOtp = _remoteRemoteAgentsSessionManager.CreateBootstrapOtp(remoteAgentStartContext.AgentInstanceId);

        // Each entry becomes "-Key Value", and the entries are joined by spaces, so the GUIDs
        // appear in hyphenated D format. Only the display name goes through QuoteArgument.
        proc.StartInfo.Arguments = String.Join(" ", 
            cliArgs.Select(x => $"-{x.Key} {x.Value}"));
        proc.StartInfo.FileName = _applicationPathMappingService.MapAppDirectoryPath(MorphAgentEXE);
        proc.StartInfo.WorkingDirectory = _applicationPathMappingService.AppRootDirectory;

        // Loads the run-as account's profile so the worker gets that user's environment and
        // registry hive.
        proc.StartInfo.LoadUserProfile = true;

        // execute as new process instance (not as ShellExecute)
        proc.StartInfo.UseShellExecute = false;

        // make possible to close opened handler
        proc.StartInfo.RedirectStandardInput = true;
        proc.StartInfo.CreateNoWindow = true;

        // handle the exit of the process
        proc.EnableRaisingEvents = true;
        // Exited fires Process_Exited only because EnableRaisingEvents is set. Cleanup removes
        // this subscription.
        proc.Exited += Process_Exited;

        return proc;
    }

    /// <summary>
    /// Kills only a Running worker that is not this process. The resulting Exited event then moves
    /// the agent to Failed, and any error is swallowed.
    /// </summary>
    public void KillProcess()
    {
        try
        {
            if (_status is AgentStatus.Running r && !IsCurrentProcess(r.Process))
            {
                r.Process.Kill();
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public void SetStartContext(AgentStartingContextBase context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        _context = context as RemoteAgentStartContext;
    }

    /// <summary>
    /// Failed becomes Stopped, Stopped is left as it is, and any other status throws.
    /// </summary>
    public void ChangeStateToStopped()
    {
        if (_status is AgentStatus.Failed)
        {
            ChangeStatus(new AgentStatus.Stopped());
        }
        else if(_status is not AgentStatus.Stopped)
        {
            throw new Exception("Only failed agent can be moved to state stopped");
        }
    }

    /// <summary>
    /// Promotes Initializing to Running with refreshed process metrics. A Running agent is left
    /// unchanged; any other status throws.
    /// </summary>
    public void ChangeStateToRunning()
    {
        if (_status is not AgentStatus.Running)
        {
            if (_status is AgentStatus.Initializing i)
            {
                ChangeStatus(new AgentStatus.Running(i.Process, i.AgentProcessMetrics.UpdateMetrics(i.Process)));
                serverLogger.LogInfo($"Worker '{DisplayName}' initialized and running.");
            }
            else
            {
                throw new InvalidOperationException("Worker is not initializing state.");
            }
        }
    }
    
    private bool TryReplaceDebugProcessReference(AgentStatus.Initializing i)
    {
        return false;
    }

    private static string GetCommandLine(Process process)
    {
        try
        {
            using var searcher = new System.Management.ManagementObjectSearcher(
                $"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}");
            using var objects = searcher.Get();
            return objects.Cast<System.Management.ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString()
                   ?? string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// From Running, this calls AgentManagement.WaitUntilCompleteAndStop and then enters Stopping;
    /// the final move to Stopped happens in Process_Exited. A Failed agent goes straight to
    /// Stopped.
    /// </summary>
    public void WaitUntilCompleteAndStop()
    {
        if (_status is AgentStatus.Running r)
        {
            AgentManagement.WaitUntilCompleteAndStop();
            ChangeStatus(new AgentStatus.Stopping(r.Process, r.AgentWorkingMetrics, r.AgentProcessMetrics));
        }
        else if (_status is AgentStatus.Failed)
        {
            ChangeStatus(new AgentStatus.Stopped());
        }
        else
        {
            throw new InvalidOperationException("Worker is not in running state");
        }
    }

    /// <summary>
    /// Fails the agent with the given exception only while it is Initializing, killing the worker
    /// unless it is this process. Errors are swallowed.
    /// </summary>
    public void FailWithException(string location, Exception ex)
    {
        try
        {
            if (_status is AgentStatus.Initializing i)
            {
                TryKillWorkerButNotSelf(i.Process);

                ChangeStatus(new AgentStatus.Failed(ex));
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Kills and disposes the worker only if it has not already exited. In attach mode the process
    /// is the host itself, so it is left running and a warning is logged.
    /// </summary>
    private void TryKillWorkerButNotSelf(Process? process)
    {
        // never kill the current process – just fail this agent session.
        if (IsCurrentProcess(process))
        {
            serverLogger.LogWarn($"Worker '{DisplayName}' initialization failed. Skipping kill because process handle points to WebConsole process.");
            return;
        }

        if (!process.HasExited)
        {
            process.Kill();
            Cleanup(process);
        }
    }

    /// <summary>
    /// Process.Id throws for a process that was never started or whose handle was released; that
    /// case counts as not the current process.
    /// </summary>
    private static bool IsCurrentProcess(Process? process)
    {
        try
        {
            return process != null && process.Id == Environment.ProcessId;
        }
        catch (Exception)
        {
            return false;
        }
    }
    
    /// <summary>
    /// Disposes the services proxy pool passed to the constructor.
    /// </summary>
    public void DisposeProxyPool()
    {
        _servicesProxyPool?.Dispose();
    }
}
