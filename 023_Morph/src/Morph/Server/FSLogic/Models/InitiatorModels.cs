using System;
using System.Net;
using System.Security.Claims;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models
{
    // Who started a command and how, as the F# model shows itself to C#: unions are abstract classes
    // with one nested class per case (NewX, IsX, Tag), records are classes with a constructor and
    // properties. Several callers read a case's value under the name of the compiled field (_e, _u,
    // _ac, _taskId ...), so those stay readable beside the properties.

    /// <summary>
    /// The channel a user came through.
    /// </summary>
    [Serializable]
    public sealed class InitiatorUserSubtype : IEquatable<InitiatorUserSubtype>
    {
        public static class Tags
        {
            public const int Web = 0;
            public const int Desktop = 1;
            public const int ExcelAddon = 2;
            public const int SFTP = 3;
        }

        private InitiatorUserSubtype(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static InitiatorUserSubtype Web { get; } = new InitiatorUserSubtype(Tags.Web);
        public static InitiatorUserSubtype Desktop { get; } = new InitiatorUserSubtype(Tags.Desktop);
        public static InitiatorUserSubtype ExcelAddon { get; } = new InitiatorUserSubtype(Tags.ExcelAddon);
        public static InitiatorUserSubtype SFTP { get; } = new InitiatorUserSubtype(Tags.SFTP);

        public bool IsWeb => this.Tag == Tags.Web;
        public bool IsDesktop => this.Tag == Tags.Desktop;
        public bool IsExcelAddon => this.Tag == Tags.ExcelAddon;
        public bool IsSFTP => this.Tag == Tags.SFTP;

        public bool Equals(InitiatorUserSubtype other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as InitiatorUserSubtype);
        public override int GetHashCode() => this.Tag;

        public override string ToString() => this.Tag switch
        {
            Tags.Web => "Web",
            Tags.Desktop => "Desktop",
            Tags.ExcelAddon => "ExcelAddon",
            _ => "SFTP",
        };
    }

    /// <summary>
    /// A user initiator: the channel and, where the sign-in fixes it, the role.
    /// </summary>
    [Serializable]
    public sealed class UserInitiatorDetail : IEquatable<UserInitiatorDetail>
    {
        public UserInitiatorDetail(InitiatorUserSubtype subtype)
            : this(subtype, UserRole.None)
        {
        }

        public UserInitiatorDetail(InitiatorUserSubtype subtype, UserRole role)
        {
            this.subtype = subtype;
            this.Role = role;
        }

        internal readonly InitiatorUserSubtype subtype;

        public InitiatorUserSubtype Subtype => this.subtype;

        public UserRole Role { get; }

        public bool Equals(UserInitiatorDetail other) => other is not null && Equals(this.subtype, other.subtype) && this.Role == other.Role;
        public override bool Equals(object obj) => this.Equals(obj as UserInitiatorDetail);
        public override int GetHashCode() => HashCode.Combine(this.subtype, this.Role);
    }

    /// <summary>
    /// What inside the server started a command.
    /// </summary>
    [Serializable]
    public abstract class InitiatorSystemSubtype
    {
        public static class Tags
        {
            // SystemModule is case 6, as the system initiator check (App/Connectors/SystemInitiatorChecks.cs)
            // reads it.
            public const int Scheduler = 0;
            public const int FileWatcher = 1;
            public const int WebHook = 2;
            public const int ExtWebTaskExecutionNotification = 3;
            public const int TaskCompleted = 4;
            public const int TaskFailed = 5;
            public const int SystemModule = 6;
            public const int TaskTrigger = 7;
        }

        private InitiatorSystemSubtype()
        {
        }

        public abstract int Tag { get; }

        public static InitiatorSystemSubtype NewScheduler(Guid taskId) => new Scheduler(taskId);
        public static InitiatorSystemSubtype NewFileWatcher(Guid fileWatcherId) => new FileWatcher(fileWatcherId);
        public static InitiatorSystemSubtype NewWebHook(string tenantId, string endpointId) => new WebHook(tenantId, endpointId);
        public static InitiatorSystemSubtype NewSystemModule(string name) => new SystemModule(name);
        public static InitiatorSystemSubtype NewTaskCompleted(Guid taskId) => new TaskCompleted(taskId);
        public static InitiatorSystemSubtype NewTaskFailed(Guid taskId) => new TaskFailed(taskId);
        public static InitiatorSystemSubtype NewExtWebTaskExecutionNotification(string gatewayWebTaskId) => new ExtWebTaskExecutionNotification(gatewayWebTaskId);
        public static InitiatorSystemSubtype NewTaskTrigger(string spaceName, CompositeTriggerSourceId compositeTriggerSourceId) => new TaskTrigger(spaceName, compositeTriggerSourceId);

        public bool IsScheduler => this.Tag == Tags.Scheduler;
        public bool IsFileWatcher => this.Tag == Tags.FileWatcher;
        public bool IsWebHook => this.Tag == Tags.WebHook;
        public bool IsSystemModule => this.Tag == Tags.SystemModule;
        public bool IsTaskCompleted => this.Tag == Tags.TaskCompleted;
        public bool IsTaskFailed => this.Tag == Tags.TaskFailed;
        public bool IsExtWebTaskExecutionNotification => this.Tag == Tags.ExtWebTaskExecutionNotification;
        public bool IsTaskTrigger => this.Tag == Tags.TaskTrigger;

        [Serializable]
        public sealed class Scheduler : InitiatorSystemSubtype
        {
            internal readonly Guid _taskId;
            internal Scheduler(Guid taskId) { this._taskId = taskId; }
            public override int Tag => Tags.Scheduler;
            public Guid taskId => this._taskId;
        }

        [Serializable]
        public sealed class FileWatcher : InitiatorSystemSubtype
        {
            internal readonly Guid _fileWatcherId;
            internal FileWatcher(Guid fileWatcherId) { this._fileWatcherId = fileWatcherId; }
            public override int Tag => Tags.FileWatcher;
            public Guid fileWatcherId => this._fileWatcherId;
        }

        [Serializable]
        public sealed class WebHook : InitiatorSystemSubtype
        {
            internal readonly string _tenantId;
            internal readonly string _endpointId;
            internal WebHook(string tenantId, string endpointId) { this._tenantId = tenantId; this._endpointId = endpointId; }
            public override int Tag => Tags.WebHook;
            public string tenantId => this._tenantId;
            public string endpointId => this._endpointId;
        }

        [Serializable]
        public sealed class SystemModule : InitiatorSystemSubtype
        {
            internal readonly string _name;
            internal SystemModule(string name) { this._name = name; }
            public override int Tag => Tags.SystemModule;
            public string name => this._name;
        }

        [Serializable]
        public sealed class TaskCompleted : InitiatorSystemSubtype
        {
            internal readonly Guid _taskId;
            internal TaskCompleted(Guid taskId) { this._taskId = taskId; }
            public override int Tag => Tags.TaskCompleted;
            public Guid taskId => this._taskId;
        }

        [Serializable]
        public sealed class TaskFailed : InitiatorSystemSubtype
        {
            internal readonly Guid _taskId;
            internal TaskFailed(Guid taskId) { this._taskId = taskId; }
            public override int Tag => Tags.TaskFailed;
            public Guid taskId => this._taskId;
        }

        [Serializable]
        public sealed class ExtWebTaskExecutionNotification : InitiatorSystemSubtype
        {
            internal readonly string _gatewayWebTaskId;
            internal ExtWebTaskExecutionNotification(string gatewayWebTaskId) { this._gatewayWebTaskId = gatewayWebTaskId; }
            public override int Tag => Tags.ExtWebTaskExecutionNotification;
            public string gatewayWebTaskId => this._gatewayWebTaskId;
        }

        [Serializable]
        public sealed class TaskTrigger : InitiatorSystemSubtype
        {
            internal readonly string _spaceName;
            internal readonly CompositeTriggerSourceId _compositeTriggerSourceId;
            internal TaskTrigger(string spaceName, CompositeTriggerSourceId compositeTriggerSourceId) { this._spaceName = spaceName; this._compositeTriggerSourceId = compositeTriggerSourceId; }
            public override int Tag => Tags.TaskTrigger;
            public string spaceName => this._spaceName;
            public CompositeTriggerSourceId compositeTriggerSourceId => this._compositeTriggerSourceId;
        }
    }

    /// <summary>
    /// A system initiator: which part of the server.
    /// </summary>
    [Serializable]
    public sealed class SystemInitiatorDetail
    {
        public SystemInitiatorDetail(InitiatorSystemSubtype subtype)
        {
            this.subtype = subtype;
        }

        internal readonly InitiatorSystemSubtype subtype;

        public InitiatorSystemSubtype Subtype => this.subtype;
    }

    /// <summary>
    /// Who started a command: a user (through a client), a caller of the API, or the server itself.
    /// </summary>
    [Serializable]
    public abstract class InitiatorType
    {
        public static class Tags
        {
            public const int User = 0;
            public const int APICall = 1;
            public const int System = 2;
        }

        private InitiatorType()
        {
        }

        public abstract int Tag { get; }

        public static InitiatorType NewUser(UserInitiatorDetail u) => new User(u);
        public static InitiatorType NewAPICall(APICallInitiatorDetail ac) => new APICall(ac);
        public static InitiatorType NewSystem(SystemInitiatorDetail e) => new System(e);

        public bool IsUser => this.Tag == Tags.User;
        public bool IsAPICall => this.Tag == Tags.APICall;
        public bool IsSystem => this.Tag == Tags.System;

        [Serializable]
        public sealed class User : InitiatorType
        {
            internal readonly UserInitiatorDetail _u;
            internal User(UserInitiatorDetail u) { this._u = u; }
            public override int Tag => Tags.User;
            public UserInitiatorDetail u => this._u;
        }

        [Serializable]
        public sealed class APICall : InitiatorType
        {
            internal readonly APICallInitiatorDetail _ac;
            internal APICall(APICallInitiatorDetail ac) { this._ac = ac; }
            public override int Tag => Tags.APICall;
            public APICallInitiatorDetail ac => this._ac;
        }

        [Serializable]
        public sealed class System : InitiatorType
        {
            internal readonly SystemInitiatorDetail _e;
            internal System(SystemInitiatorDetail e) { this._e = e; }
            public override int Tag => Tags.System;
            public SystemInitiatorDetail e => this._e;
            // The name of the case field that the tasks dashboard hub reads.
            public SystemInitiatorDetail Item => this._e;
        }
    }

    /// <summary>
    /// How the initiator proved who it is.
    /// </summary>
    [Serializable]
    public abstract class InitiatorAuthentication : IEquatable<InitiatorAuthentication>
    {
        public static class Tags
        {
            public const int Anonymous = 0;
            public const int System = 1;
            public const int UserPassword = 2;
            public const int SpacePassword = 3;
            public const int WindowsIdentity = 4;
            public const int GetWebhookToken = 5;
            public const int ApiServerKey = 6;
            public const int ApiKey = 7;
            public const int ExternalIdentity = 8;
            public const int RescueLogin = 9;
        }

        private static readonly InitiatorAuthentication _unique_Anonymous = new _Anonymous();
        private static readonly InitiatorAuthentication _unique_System = new _System();

        private InitiatorAuthentication()
        {
        }

        public abstract int Tag { get; }

        public static InitiatorAuthentication Anonymous => _unique_Anonymous;
        public static InitiatorAuthentication System => _unique_System;
        public static InitiatorAuthentication NewUserPassword(string userName) => new UserPassword(userName);
        public static InitiatorAuthentication NewSpacePassword(string spaceName) => new SpacePassword(spaceName);
        public static InitiatorAuthentication NewWindowsIdentity(string windowsIdentity) => new WindowsIdentity(windowsIdentity);
        public static InitiatorAuthentication NewGetWebhookToken(string spaceName, Guid taskId, string tokenSignature) => new GetWebhookToken(spaceName, taskId, tokenSignature);
        public static InitiatorAuthentication NewApiServerKey(string apiServerCredentialName) => new ApiServerKey(apiServerCredentialName);
        public static InitiatorAuthentication NewApiKey(string apiKeyName) => new ApiKey(apiKeyName);
        public static InitiatorAuthentication NewExternalIdentity(string fqn) => new ExternalIdentity(fqn);
        public static InitiatorAuthentication NewRescueLogin(string fqn) => new RescueLogin(fqn);

        public bool IsAnonymous => this.Tag == Tags.Anonymous;
        public bool IsSystem => this.Tag == Tags.System;
        public bool IsUserPassword => this.Tag == Tags.UserPassword;
        public bool IsSpacePassword => this.Tag == Tags.SpacePassword;
        public bool IsWindowsIdentity => this.Tag == Tags.WindowsIdentity;
        public bool IsGetWebhookToken => this.Tag == Tags.GetWebhookToken;
        public bool IsApiServerKey => this.Tag == Tags.ApiServerKey;
        public bool IsApiKey => this.Tag == Tags.ApiKey;
        public bool IsExternalIdentity => this.Tag == Tags.ExternalIdentity;
        public bool IsRescueLogin => this.Tag == Tags.RescueLogin;

        /// <summary>
        /// The name the initiator authenticated with (user name, Windows account, external identity,
        /// space name, credential name); None for anonymous, system and webhook-token calls.
        /// </summary>
        public FSharpOption<string> GetIdentity()
        {
            string identity = this switch
            {
                UserPassword x => x._userName,
                SpacePassword x => x._spaceName,
                WindowsIdentity x => x._windowsIdentity,
                ApiServerKey x => x._apiServerCredentialName,
                ApiKey x => x._apiKeyName,
                ExternalIdentity x => x._fqn,
                RescueLogin x => x._fqn,
                _ => null,
            };
            return identity == null ? FSharpOption<string>.None : FSharpOption<string>.Some(identity);
        }

        protected abstract object Value { get; }

        public bool Equals(InitiatorAuthentication other) => other is not null && other.Tag == this.Tag && Equals(this.Value, other.Value);
        public override bool Equals(object obj) => this.Equals(obj as InitiatorAuthentication);
        public override int GetHashCode() => HashCode.Combine(this.Tag, this.Value);

        [Serializable]
        public sealed class _Anonymous : InitiatorAuthentication
        {
            public override int Tag => Tags.Anonymous;
            protected override object Value => null;
        }

        [Serializable]
        public sealed class _System : InitiatorAuthentication
        {
            public override int Tag => Tags.System;
            protected override object Value => null;
        }

        [Serializable]
        public sealed class UserPassword : InitiatorAuthentication
        {
            internal readonly string _userName;
            internal UserPassword(string userName) { this._userName = userName; }
            public override int Tag => Tags.UserPassword;
            public string userName => this._userName;
            protected override object Value => this._userName;
        }

        [Serializable]
        public sealed class SpacePassword : InitiatorAuthentication
        {
            internal readonly string _spaceName;
            internal SpacePassword(string spaceName) { this._spaceName = spaceName; }
            public override int Tag => Tags.SpacePassword;
            public string spaceName => this._spaceName;
            protected override object Value => this._spaceName;
        }

        [Serializable]
        public sealed class WindowsIdentity : InitiatorAuthentication
        {
            internal readonly string _windowsIdentity;
            internal WindowsIdentity(string windowsIdentity) { this._windowsIdentity = windowsIdentity; }
            public override int Tag => Tags.WindowsIdentity;
            public string windowsIdentity => this._windowsIdentity;
            protected override object Value => this._windowsIdentity;
        }

        [Serializable]
        public sealed class GetWebhookToken : InitiatorAuthentication
        {
            internal readonly string _spaceName;
            internal readonly Guid _taskId;
            internal readonly string _tokenSignature;
            internal GetWebhookToken(string spaceName, Guid taskId, string tokenSignature) { this._spaceName = spaceName; this._taskId = taskId; this._tokenSignature = tokenSignature; }
            public override int Tag => Tags.GetWebhookToken;
            public string spaceName => this._spaceName;
            public Guid taskId => this._taskId;
            public string tokenSignature => this._tokenSignature;
            protected override object Value => Tuple.Create(this._spaceName, this._taskId, this._tokenSignature);
        }

        [Serializable]
        public sealed class ApiServerKey : InitiatorAuthentication
        {
            internal readonly string _apiServerCredentialName;
            internal ApiServerKey(string apiServerCredentialName) { this._apiServerCredentialName = apiServerCredentialName; }
            public override int Tag => Tags.ApiServerKey;
            public string apiServerCredentialName => this._apiServerCredentialName;
            protected override object Value => this._apiServerCredentialName;
        }

        [Serializable]
        public sealed class ApiKey : InitiatorAuthentication
        {
            internal readonly string _apiKeyName;
            internal ApiKey(string apiKeyName) { this._apiKeyName = apiKeyName; }
            public override int Tag => Tags.ApiKey;
            public string apiKeyName => this._apiKeyName;
            protected override object Value => this._apiKeyName;
        }

        [Serializable]
        public sealed class ExternalIdentity : InitiatorAuthentication
        {
            internal readonly string _fqn;
            internal ExternalIdentity(string fqn) { this._fqn = fqn; }
            public override int Tag => Tags.ExternalIdentity;
            public string fqn => this._fqn;
            protected override object Value => this._fqn;
        }

        [Serializable]
        public sealed class RescueLogin : InitiatorAuthentication
        {
            internal readonly string _fqn;
            internal RescueLogin(string fqn) { this._fqn = fqn; }
            public override int Tag => Tags.RescueLogin;
            public string fqn => this._fqn;
            protected override object Value => this._fqn;
        }
    }

    /// <summary>
    /// What a client can take in the answers (older clients get the older forms).
    /// </summary>
    [Serializable]
    public sealed class ClientSupportedFeatures
    {
        public ClientSupportedFeatures(bool forceUnauthorizedForWrongSession, bool sharedConnectors, bool computationRetryState)
        {
            this.ForceUnauthorizedForWrongSession = forceUnauthorizedForWrongSession;
            this.SharedConnectors = sharedConnectors;
            this.ComputationRetryState = computationRetryState;
        }

        /// <summary>A request with a key of a session that is no longer open gets 401, not a new anonymous session.</summary>
        public bool ForceUnauthorizedForWrongSession { get; }

        public bool SharedConnectors { get; }

        /// <summary>Computation items carry the retry state.</summary>
        public bool ComputationRetryState { get; }

        public static ClientSupportedFeatures None() => new ClientSupportedFeatures(false, false, false);

        public ClientSupportedFeatures WithForceUnauthorizedForWrongSession() =>
            new ClientSupportedFeatures(true, this.SharedConnectors, this.ComputationRetryState);
    }

    /// <summary>
    /// The client a request came from: its versions (when it sends them), its address and what it supports.
    /// </summary>
    [Serializable]
    public sealed class ClientDetails
    {
        public ClientDetails(FSharpOption<Version> clientSdkVersion, FSharpOption<Version> clientVersion, IPAddress clientIp, bool isLocalRequest, ClientSupportedFeatures features)
        {
            this.clientSdkVersion = clientSdkVersion;
            this.clientVersion = clientVersion;
            this.clientIp = clientIp;
            this.isLocalRequest = isLocalRequest;
            this.features = features;
        }

        internal readonly FSharpOption<Version> clientSdkVersion;
        internal readonly FSharpOption<Version> clientVersion;
        internal readonly IPAddress clientIp;
        internal readonly bool isLocalRequest;
        internal readonly ClientSupportedFeatures features;

        public FSharpOption<Version> ClientSdkVersion => this.clientSdkVersion;
        public FSharpOption<Version> ClientVersion => this.clientVersion;
        public IPAddress ClientIp => this.clientIp;
        public bool IsLocalRequest => this.isLocalRequest;
        public ClientSupportedFeatures Features => this.features;

        /// <summary>No request: no versions, no address, no features (system contexts).</summary>
        public static ClientDetails None() => new ClientDetails(FSharpOption<Version>.None, FSharpOption<Version>.None, null, false, ClientSupportedFeatures.None());

        public FSharpOption<IPAddress> ClientIpAsOption() => this.clientIp == null ? FSharpOption<IPAddress>.None : FSharpOption<IPAddress>.Some(this.clientIp);
    }

    /// <summary>
    /// Everything a command knows of who runs it: initiator, authentication, client, identity, claims,
    /// permissions and (for signed-in users) the session.
    /// </summary>
    [Serializable]
    public partial class InitiatorContext
    {
        public InitiatorContext(InitiatorType initiator, InitiatorAuthentication initiatorAuthentication, ClientDetails clientDetails, MorphUserIdentityBase userIdentity, ClaimsPrincipal claimsPrincipal, IEffectivePermissions effectivePermissions, FSharpOption<UserSessionId> userSessionId)
        {
            this.initiator = initiator;
            this.initiatorAuthentication = initiatorAuthentication;
            this.clientDetails = clientDetails;
            this.userIdentity = userIdentity;
            this.claimsPrincipal = claimsPrincipal;
            this.effectivePermissions = effectivePermissions;
            this.userSessionId = userSessionId;
        }

        internal readonly InitiatorType initiator;
        internal readonly InitiatorAuthentication initiatorAuthentication;
        internal readonly ClientDetails clientDetails;
        internal readonly MorphUserIdentityBase userIdentity;
        internal readonly ClaimsPrincipal claimsPrincipal;
        internal readonly IEffectivePermissions effectivePermissions;
        internal readonly FSharpOption<UserSessionId> userSessionId;

        public InitiatorType Initiator => this.initiator;
        public InitiatorAuthentication InitiatorAuthentication => this.initiatorAuthentication;
        public ClientDetails ClientDetails => this.clientDetails;
        public MorphUserIdentityBase UserIdentity => this.userIdentity;
        public ClaimsPrincipal ClaimsPrincipal => this.claimsPrincipal;
        public IEffectivePermissions EffectivePermissions => this.effectivePermissions;
        public FSharpOption<UserSessionId> UserSessionId => this.userSessionId;
    }
}
