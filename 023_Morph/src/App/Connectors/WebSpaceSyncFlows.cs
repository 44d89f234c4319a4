/*
 * Builds the Ply-based asynchronous flows that create, update, load, fetch, upload and preview
 * gateway web spaces through a WebSpaceSyncClient, and maps the resulting WebSpaceDto into a
 * GatewayWebSpace. Each operation is split into small FSharpFunc closures: a runner, a request, a
 * continuation and an error handler. A runner hands its request object and its error handler to
 * Ply's tryWith, so any exception raised by the request becomes an Error result via
 * TranslateApiSyncError instead of escaping. Continuations hold the pending awaiter plus the
 * tenant id or qualified name that the mapping step needs. The static helpers perform that final
 * mapping and wrap the result as Ok.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using System.IO;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Executors;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;
using Ply;

namespace App.Connectors;

static partial class WebSpaceSyncFlows {
  /// <summary>
  /// Combines tenantId with the DTO's own Id into a GatewayWebSpaceFqn, maps the DTO under that
  /// name and returns an already-completed Ply holding Ok. No path here produces Error; an
  /// exception thrown by the mapper propagates to the caller rather than being turned into a
  /// result.
  /// </summary>
  internal static Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> BuildTenantWebSpace(string tenantId, WebSpaceDto resultDto) {
    GatewayWebSpaceFqn gatewayWebSpaceFqn = new GatewayWebSpaceFqn(tenantId, resultDto.Id);
    GatewayWebSpace success = GatewayWebSpaceDtoMapper.ToGatewayWebSpace(gatewayWebSpaceFqn, resultDto);
    return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewOk(success));
  }

  /// <summary>
  /// Same steps and result as BuildTenantWebSpace: the qualified name is built from tenantId and
  /// resultDto.Id, mapped, and wrapped as a completed Ok.
  /// </summary>
  internal static Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> BuildTenantWebSpaceResult(string tenantId, WebSpaceDto resultDto) {
    GatewayWebSpaceFqn gatewayWebSpaceFqn = new GatewayWebSpaceFqn(tenantId, resultDto.Id);
    GatewayWebSpace success = GatewayWebSpaceDtoMapper.ToGatewayWebSpace(gatewayWebSpaceFqn, resultDto);
    return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewOk(success));
  }

  /// <summary>
  /// Unlike the tenant-based helpers, the qualified name is taken as given rather than rebuilt from
  /// resultDto.Id, so the caller's name wins if the two disagree.
  /// </summary>
  internal static Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> MapWebSpaceFqn(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceDto resultDto) {
    GatewayWebSpace success = GatewayWebSpaceDtoMapper.ToGatewayWebSpace(gatewayWebSpaceFqn, resultDto);
    return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewOk(success));
  }

  /// <summary>
  /// Identical in behaviour to MapWebSpaceFqn: the given name and DTO are mapped and returned as a
  /// completed Ok.
  /// </summary>
  internal static Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> MapWebSpaceFqnOk(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceDto resultDto) {
    GatewayWebSpace success = GatewayWebSpaceDtoMapper.ToGatewayWebSpace(gatewayWebSpaceFqn, resultDto);
    return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewOk(success));
  }

  /// <summary>
  /// Identical in behaviour to MapWebSpaceFqn; the caller-supplied qualified name is used
  /// unchanged.
  /// </summary>
  internal static Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> MapWebSpaceFqnResult(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceDto resultDto) {
    GatewayWebSpace success = GatewayWebSpaceDtoMapper.ToGatewayWebSpace(gatewayWebSpaceFqn, resultDto);
    return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewOk(success));
  }

  [Serializable]
  internal sealed partial class CreateWebSpaceContinuation : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    /// <summary>
    /// Kept beside the awaiter so the tenant is still available once the awaited WebSpaceDto is
    /// ready, matching the tenantId parameter that BuildTenantWebSpace expects.
    /// </summary>
    public string tenantId;

    /// <summary>
    /// Holds the in-flight WebSpaceDto task's awaiter between suspension and resumption; the
    /// attribute only hides it from debugger variable views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<WebSpaceDto> Awaiter;

    [DebuggerNonUserCode]
    internal CreateWebSpaceContinuation(string tenantId, TaskAwaiter<WebSpaceDto> awaiter) {
      this.tenantId = tenantId;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class CreateWebSpaceErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    /// <summary>
    /// Client whose TranslateApiSyncError turns a caught exception into a GatewayWebSyncError.
    /// </summary>
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    /// <summary>
    /// Never rethrows: every exception handed in by tryWith becomes a completed Error. The
    /// cancellation token is passed along so the translation has it available together with the
    /// exception.
    /// </summary>
    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Exception ex) {
      return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class CreateWebSpaceRunner : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CreateGatewayWebSpace syncCommand;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // A new request and error handler are created on each Invoke, so each run gets its own
      // closures. tryWith runs the request and sends any exception, whether thrown at once or
      // during awaiting, to the handler, keeping the outward type a result.
      return Ply.TplPrimitives.tryWith<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new CreateWebSpaceRequest(@this, syncCommand, cancellationToken), new CreateWebSpaceErrorHandler(@this, cancellationToken));
    }
  }

  [Serializable]
  internal sealed partial class UpdateWebSpaceContinuation : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public string tenantId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<WebSpaceDto> Awaiter;

    [DebuggerNonUserCode]
    internal UpdateWebSpaceContinuation(string tenantId, TaskAwaiter<WebSpaceDto> awaiter) {
      this.tenantId = tenantId;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class UpdateWebSpaceErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Exception ex) {
      // Same translation as the create path; update failures surface as Error rather than as
      // exceptions.
      return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class UpdateWebSpaceRunner : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public UpdateGatewayWebSpace syncCommand;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // Same guarded pattern as the create runner, with the update command carried into
      // UpdateWebSpaceRequest.
      return Ply.TplPrimitives.tryWith<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new UpdateWebSpaceRequest(@this, syncCommand, cancellationToken), new UpdateWebSpaceErrorHandler(@this, cancellationToken));
    }
  }

  [Serializable]
  internal sealed partial class PreviewUrlContinuation : FSharpFunc<Unit, Ply<FSharpResult<string, GatewayWebSyncError>>> {
    /// <summary>
    /// Awaiter for a string-producing task; this flow yields a plain string result instead of a
    /// GatewayWebSpace, and it carries no tenant or name.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<string> Awaiter;

    [DebuggerNonUserCode]
    internal PreviewUrlContinuation(TaskAwaiter<string> awaiter) {
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class PreviewUrlErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<string, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<string, GatewayWebSyncError>> Invoke(Exception ex) {
      // Wraps the translated error in a string-typed result so it fits the preview flow's
      // signature.
      return new Ply<FSharpResult<string, GatewayWebSyncError>>(FSharpResult<string, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class PreviewUrlRunner : FSharpFunc<Unit, Ply<FSharpResult<string, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public PreviewWebSpacePublicUrl syncCommand;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<string, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // Runs the preview request under tryWith so failures come back as Error with the same
      // translation as the other flows.
      return Ply.TplPrimitives.tryWith<FSharpResult<string, GatewayWebSyncError>>(new PreviewUrlRequest(@this, syncCommand, cancellationToken), new PreviewUrlErrorHandler(@this, cancellationToken));
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnSyncContinuation : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    /// <summary>
    /// A ConfiguredTaskAwaiter, unlike the TaskAwaiter used in the create and update continuations,
    /// meaning the awaited task was configured through ConfigureAwait before being awaited.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal WebSpaceFqnSyncContinuation(GatewayWebSpaceFqn gatewayWebSpaceFqn, ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter awaiter) {
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnSyncErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Exception ex) {
      return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnSyncRunner : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // Uses the caller's qualified name rather than a tenant id, which fits the MapWebSpaceFqn
      // style helpers that take a GatewayWebSpaceFqn directly.
      return Ply.TplPrimitives.tryWith<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceFqnSyncRequest(@this, gatewayWebSpaceFqn, cancellationToken), new WebSpaceFqnSyncErrorHandler(@this, cancellationToken));
    }
  }

  /// <summary>
  /// Stateless mapper from a validation DTO to the gateway validation error type; the single shared
  /// Instance can be reused because it holds no fields.
  /// </summary>
  [Serializable]
  internal sealed class ValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> {
    internal static readonly ValidationErrorMapper Instance = new ValidationErrorMapper();

    [DebuggerNonUserCode]
    internal ValidationErrorMapper() {
    }

    public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto) {
      // Only null is rejected; an empty Field string passes and reaches the constructed error
      // unchanged.
      if (dto.Field == null) {
        throw new ArgumentException("mapValidationError: Field is empty string", "dto");
      }

      // ToArray copies the messages into a new array, so later changes to the DTO's collection do
      // not reach the built error.
      return new GatewayWebTaskValidationError(dto.ErrorsMessages.ToArray(), dto.Field);
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnLoadContinuation : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal WebSpaceFqnLoadContinuation(GatewayWebSpaceFqn gatewayWebSpaceFqn, ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter awaiter) {
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnLoadErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Exception ex) {
      // The load flow translates exceptions exactly like the sync flow, producing a completed
      // Error.
      return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnLoadRunner : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // Guards WebSpaceFqnLoadRequest with tryWith so a failed load yields Error rather than
      // throwing.
      return Ply.TplPrimitives.tryWith<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceFqnLoadRequest(@this, gatewayWebSpaceFqn, cancellationToken), new WebSpaceFqnLoadErrorHandler(@this, cancellationToken));
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnFetchContinuation : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal WebSpaceFqnFetchContinuation(GatewayWebSpaceFqn gatewayWebSpaceFqn, ConfiguredTaskAwaitable<WebSpaceDto>.ConfiguredTaskAwaiter awaiter) {
      this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      this.Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnFetchErrorHandler : FSharpFunc<Exception, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Exception ex) {
      // Shared by the fetch continuation's flow and by the upload runner below; in both,
      // exceptions are translated into Error.
      return new Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(FSharpResult<GatewayWebSpace, GatewayWebSyncError>.NewError(@this.TranslateApiSyncError(ex, cancellationToken)));
    }
  }

  [Serializable]
  internal sealed partial class WebSpaceFqnUploadRunner : FSharpFunc<Unit, Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>> {
    public WebSpaceSyncClient @this;

    public GatewayWebSpaceFqn gatewayWebSpaceFqn;

    /// <summary>
    /// Passed as-is to the upload request; nothing in this runner disposes or rewinds it, so its
    /// lifetime and position stay the caller's concern.
    /// </summary>
    public Stream stream;

    public CancellationToken cancellationToken;

    public override Ply<FSharpResult<GatewayWebSpace, GatewayWebSyncError>> Invoke(Unit unitVar) {
      // Pairs the upload request with WebSpaceFqnFetchErrorHandler, so an upload failure is
      // translated the same way as a fetch failure and returned as Error.
      return Ply.TplPrimitives.tryWith<FSharpResult<GatewayWebSpace, GatewayWebSyncError>>(new WebSpaceFqnUploadRequest(@this, gatewayWebSpaceFqn, stream, cancellationToken), new WebSpaceFqnFetchErrorHandler(@this, cancellationToken));
    }
  }
}
