/*
 * Keeps the in-memory state of dynamic user licenses (license file details, a concurrent
 * dictionary of user assignments keyed by Guid, and a pack collection) and exposes async
 * operations over it. Each public operation wraps a workflow object from
 * DynamicLicensingOperations, built with this instance and the request, and runs it through Ply as
 * a Task. The static helpers turn repository rows into assignment objects and keep the dictionary
 * in step with the repository, deleting or quarantining rows as their status requires. They also
 * validate packs before an assignment is made and compute token expiry. buildLicenseData rebuilds
 * the whole state from every stored row, and logResult records how each license request turned
 * out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DynamicLicensing;

[global::System.Serializable]
public partial class DynamicUserLicensesService : global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService
{
    /// <summary>
    /// The fields are internal so the workflow objects, which receive this instance through their
    /// constructors, can reach the shared dependencies and state.
    /// </summary>
    internal global::Morph.Server.FSLogic.DynamicLicensing.IDynamicLicenseTokenIssuingService tokenIssuingService;

    internal global::Morph.Server.FSLogic.Interfaces.IEventBusPipe<global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService> eventBusPipe;

    internal global::Morph.Server.FSLogic.Interfaces.IConfigurationsDbContext db;

    /// <summary>
    /// The loggers are F# functions: logDebug and logInfo take a message string, while logException
    /// takes an exception and message pair, as logResult shows.
    /// </summary>
    internal global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> logInfo;

    internal global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> logDebug;

    internal global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::System.Exception, string>, global::Microsoft.FSharp.Core.Unit> logException;

    /// <summary>
    /// None of the static helpers below acquire this semaphore themselves.
    /// </summary>
    internal global::System.Threading.SemaphoreSlim _lock;

    /// <summary>
    /// Holds three parts, matching the constructor call in buildLicenseData: license file details,
    /// the assignment dictionary (hri) and the pack collection (hrj). updateAssigment reads hri and
    /// hrj from this object.
    /// </summary>
    internal global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesData _data;

    /// <summary>
    /// Every public operation follows one pattern: it builds a workflow object that captures this
    /// service (and the request, where there is one) and hands it to Ply's runAsTask, which drives
    /// the workflow and exposes its result as a Task.
    /// </summary>
    public global::System.Threading.Tasks.Task<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicensesSnapshot> DynamicLicensesSnapshotAsync() => global::Ply.TplPrimitives.runAsTask<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicensesSnapshot>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.DynamicLicensesSnapshotWorkflow(this));

    /// <summary>
    /// Failures in this and the following operations come back through the Error case of the
    /// FSharpResult in the return type, carrying an Exception.
    /// </summary>
    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment, global::System.Exception>> AssignAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.AddUserRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.AssignWorkflow(this, request));

    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.RevertQuarantineResponse, global::System.Exception>> RevertQuarantineAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.RevertQuarantineRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.RevertQuarantineResponse, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.RevertQuarantineWorkflow(this, request));

    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DeleteAssignmentResponse, global::System.Exception>> DeleteAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.DeleteAssignmentRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DeleteAssignmentResponse, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.DeleteWorkflow(this, request));

    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ChangeAssignmentResponse, global::System.Exception>> ChangeAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ChangeAssignmentRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ChangeAssignmentResponse, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.ChangeWorkflow(this, request));

    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseResponse, global::System.Exception>> ObtainLicenseAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseResponse, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.ObtainLicenseWorkflow(this, request));

    /// <summary>
    /// Takes the same ObtainLicenseRequest as ObtainLicenseAsync but runs a different workflow and
    /// returns a PreviewLicenseResponse.
    /// </summary>
    public global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.PreviewLicenseResponse, global::System.Exception>> PreviewLicenseAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseRequest request) => global::Ply.TplPrimitives.runAsTask<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.PreviewLicenseResponse, global::System.Exception>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.PreviewLicenseWorkflow(this, request));

    /// <summary>
    /// The explicit interface members forward to the class's own methods, so callers through the
    /// interface and direct callers run the same workflows.
    /// </summary>
    global::System.Threading.Tasks.Task global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.InitAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.LicenseFileDetails licenseFileDetails) => this.InitAsync(licenseFileDetails);

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.AssignAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.AddUserRequest request) => this.AssignAsync(request);

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.DeleteAssignmentResponse, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.DeleteAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.DeleteAssignmentRequest request) => this.DeleteAsync(request);

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ChangeAssignmentResponse, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.ChangeAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ChangeAssignmentRequest request) => this.ChangeAsync(request);

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.RevertQuarantineResponse, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.RevertQuarantineAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.RevertQuarantineRequest request) => this.RevertQuarantineAsync(request);

    global::System.Threading.Tasks.Task<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicensesSnapshot> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.DynamicLicensesSnapshotAsync() => this.DynamicLicensesSnapshotAsync();

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseResponse, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.ObtainLicenseAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseRequest request) => this.ObtainLicenseAsync(request);

    global::System.Threading.Tasks.Task<global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.PreviewLicenseResponse, global::System.Exception>> global::Morph.Server.FSLogic.DynamicLicensing.IDynamicUserLicensesService.PreviewLicenseAsync(global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseRequest request) => this.PreviewLicenseAsync(request);

    /// <summary>
    /// Sends all the lines as one batch at Debug level through the event bus pipe, rather than
    /// through the logDebug function.
    /// </summary>
    internal void logDebugMulti(global::System.Collections.Generic.IEnumerable<string> lines)
    {
        eventBusPipe.LogMulti(global::Morph.Scheduler.LogLevel.Debug, lines);
    }

    /// <summary>
    /// Trims the name, then lower-cases it with the invariant culture, so "  Alice " becomes
    /// "alice". mapDynamicLicenseAssignment uses this to fill the normalized-name slot from hbm.
    /// </summary>
    internal static string normalizeUserName(string name)
    {
        return name.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Applies the same rule as user names, so " Pro " and "PRO" both become "pro".
    /// </summary>
    internal static string normalizePackName(string name)
    {
        return name.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Queues a DynamicLicensesDashboardChanged event on the pipe; the event is built with no
    /// arguments.
    /// </summary>
    internal void triggerChangedEvent()
    {
        eventBusPipe.EnqueueEvent(new global::Morph.Server.FSLogic.Events.DynamicLicensesDashboardChanged());
    }

    /// <summary>
    /// Logs the outcome of an obtain-license request, with detail that depends on whether the
    /// initiator in gul is a desktop client or the system itself.
    /// </summary>
    internal void logResult(global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseRequest request, global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseResponse, global::System.Exception> result)
    {
        var initiator = request.gul;
        // A _SystemInternal initiator skips this block and reaches the system-side checks at the
        // end of the method.
        if (initiator is global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseInitiator._SystemInternal)
        {
        }
        else
        {
            // Every initiator that is not _SystemInternal is handled as Desktop here; its _details
            // supply the client values written to the log below.
            var details = ((global::Morph.Server.FSLogic.Models.DynamicLicensing.ObtainLicenseInitiator.Desktop)initiator)._details;
            if (result.IsOk)
            {
                // On success, one debug line is written with the token's gup value as an ISO 8601
                // date and the client value guj, and the method returns without the detailed dump.
                var okRes = result.ResultValue;
                logDebug.Invoke($"User '{request.guk}' obtained a dynamic license token till {global::Morph.CSContracts.Util.DateTimeUtil.ToISO8601Date(okRes.gup)} (UserIp: {details.guj})");
                return;
            }

            var err = result.ErrorValue;
            // An expected DynamicLicenseTokenObtainException is logged at debug level by its
            // message alone. Any other exception goes through logException, with the exception
            // object attached.
            if (err is global::Morph.Server.FSLogic.Models.Exceptions.DynamicLicenseTokenObtainException ex)
            {
                logDebug.Invoke(ex.Message);
            }
            else
            {
                logException.Invoke(new global::System.Tuple<global::System.Exception, string>(err, $"An error occurred when the user '{request.guk}' tried to obtain a dynamic license."));
            }

            // On any desktop failure, a multi-line summary follows. It places the client-side time
            // (guh) next to the server's current UTC time, along with gug in readable form, gui
            // and guj.
            string msg = new global::System.Text.StringBuilder().AppendLine($"License request details for '{request.guk}'").Append("UserApplicationType:").AppendLine(details.gug.AsHumanReadable()).Append("ClientDateTime:").AppendLine(global::Morph.CSContracts.Util.DateTimeUtil.ToISO8601Date(details.guh)).Append("SupportedTokenVersion:").AppendLine(details.gui.ToString()).Append("UserIp:").AppendLine(details.guj).Append("ServerDateTime:").AppendLine(global::Morph.CSContracts.Util.DateTimeUtil.ToISO8601Date(global::System.DateTime.UtcNow)).ToString();
            logDebug.Invoke(msg);
            return;
        }

        // For the system initiator, success logs nothing and a DynamicLicenseTokenObtainException
        // is also silent; only other exceptions are logged.
        if (result.IsOk)
        {
        }
        else
        {
            var systemErr = result.ErrorValue;
            if (systemErr is global::Morph.Server.FSLogic.Models.Exceptions.DynamicLicenseTokenObtainException)
            {
                return;
            }
            else
            {
                logException.Invoke(new global::System.Tuple<global::System.Exception, string>(systemErr, $"An error occurred when the system tried to obtain a dynamic license for user '{request.guk}'."));
                return;
            }
        }
    }

    /// <summary>
    /// F# represents None as null, so a null argument means no version string was given, and
    /// returning null yields None.
    /// </summary>
    internal static global::Microsoft.FSharp.Core.FSharpOption<global::System.Version> tryParseAppVersion(global::Microsoft.FSharp.Core.FSharpOption<string> str)
    {
        if (str is null)
        {
            return null;
        }

        // Version.TryParse needs at least a major and a minor part: "5.2.1" gives Some, while "5"
        // or "beta" gives None.
        if (global::System.Version.TryParse(str.Value, out var version))
        {
            return global::Microsoft.FSharp.Core.FSharpOption<global::System.Version>.Some(version);
        }

        return null;
    }

    internal static global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment mapDynamicLicenseAssignment(global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity dbentity, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs)
    {
        global::Morph.Server.FSLogic.Models.DynamicLicensing.UserApplicationType application;
        // The application becomes Named only when hbs is present and hbr parses as a Version. A
        // name with an unparsable version falls back to None, just like a missing name.
        if (dbentity.hbs is not null)
        {
            var app = dbentity.hbs.Value;
            global::Microsoft.FSharp.Core.FSharpOption<global::System.Version> appVersion = global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.tryParseAppVersion(dbentity.hbr);
            if (appVersion is null)
            {
                application = global::Morph.Server.FSLogic.Models.DynamicLicensing.UserApplicationType.None;
            }
            else
            {
                application = global::Morph.Server.FSLogic.Models.DynamicLicensing.UserApplicationType.NewNamed(app, appVersion.Value);
            }
        }
        else
        {
            application = global::Morph.Server.FSLogic.Models.DynamicLicensing.UserApplicationType.None;
        }

        global::Morph.Server.FSLogic.Models.DynamicLicensing.Quarantine quarantine;
        // An assignment counts as quarantined only when both hbv and hbt are set, and hbt becomes
        // the quarantined date. When hbp is missing, DateTime.MinValue is passed as the expiration
        // argument.
        if (dbentity.hbv is not null && dbentity.hbt is not null)
        {
            var quarantinedDate = dbentity.hbt.Value;
            if (dbentity.hbp is not null)
            {
                var quarantineEexpirationDate = dbentity.hbp.Value;
                quarantine = global::Morph.Server.FSLogic.Models.DynamicLicensing.Quarantine.NewQuarantined(quarantineEexpirationDate, quarantinedDate);
            }
            else
            {
                quarantine = global::Morph.Server.FSLogic.Models.DynamicLicensing.Quarantine.NewQuarantined(global::System.DateTime.MinValue, quarantinedDate);
            }
        }
        else
        {
            quarantine = global::Morph.Server.FSLogic.Models.DynamicLicensing.Quarantine.None;
        }

        // The pack lookup by hbn may give None. That option is passed to ResolveAssignmentStatus
        // together with the application and the raw row, and it is also stored on the result
        // unchanged.
        var pack = packs.TryGetPack(dbentity.hbn);
        global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentStatus status = global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.ResolveAssignmentStatus(application, dbentity, pack);

        // hbm is passed twice, once raw and once normalized. The tag string hbo is parsed through
        // TagsHelper before it is stored.
        return new global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment(dbentity.hbj, dbentity.hbl, dbentity.hbm, global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.normalizeUserName(dbentity.hbm), status, dbentity.hbn, global::Morph.Server.FSLogic.Helpers.TagsHelper.parseTagsString(dbentity.hbo), pack, dbentity.hbq, dbentity.hbp, dbentity.hbt, dbentity.hbk, application, dbentity.hbu, quarantine);
    }

    /// <summary>
    /// Maps one row and brings the shared dictionary and the repository in line with the status
    /// that results from it.
    /// </summary>
    internal static global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment fillAssigment(global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Guid, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment> assignments, global::Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository repo, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity dbRecord, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs)
    {
        var fullAssignment = global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.mapDynamicLicenseAssignment(dbRecord, packs);
        // A deleted status removes the row from the repository and the entry from the dictionary.
        // TryRemove tolerates a missing key, so a row that was never added is still handled. The
        // mapped object is returned either way, so callers can see the deleted status.
        if (fullAssignment.grd.IsDeleted)
        {
            repo.Delete(fullAssignment.gqz);
            assignments.TryRemove(fullAssignment.gqz, out _);
        }
        else
        {
            // The indexer inserts the entry or replaces the one with the same gqz, so remapping a
            // changed row overwrites its older version.
            assignments[fullAssignment.gqz] = fullAssignment;
        }

        return fullAssignment;
    }

    /// <summary>
    /// Shortcut that runs fillAssigment against the dictionary (hri) and packs (hrj) of the given
    /// data object.
    /// </summary>
    internal static global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment updateAssigment(global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesData data, global::Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository repo, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity dbRecord)
    {
        return global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.fillAssigment(data.hri, repo, dbRecord, data.hrj);
    }

    /// <summary>
    /// Turns the optional pack lookup into a Result, so a missing name becomes Error "pack 'x' not
    /// found." and can flow straight into validatePackForAssignation.
    /// </summary>
    internal static global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception> tryFindPackByNameAsResult(global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs, string packName)
    {
        var foundPack = packs.TryGetPack(packName);
        if (foundPack is null)
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewError(new global::System.Exception($"pack '{packName}' not found."));
        }
        else
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewOk(foundPack.Value);
        }
    }

    /// <summary>
    /// Checks run in order: an incoming Error passes through unchanged, then an expired pack is
    /// rejected, then a pack with no free slots is rejected.
    /// </summary>
    internal static global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception> validatePackForAssignation(global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception> pack)
    {
        if (pack.IsOk)
        {
            var packItem = pack.ResultValue;
            if (!packItem.IsExpired)
            {
                // For example, a pack named "pro" that has not expired but has Available 0 yields
                // Error "pack 'pro' is full."; with Available 3 the pack is returned as Ok.
                if (packItem.Available > 0)
                {
                    return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewOk(packItem);
                }
                else
                {
                    return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewError(new global::System.Exception($"pack '{packItem.gpi}' is full."));
                }
            }
            else
            {
                return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewError(new global::System.Exception($"pack '{packItem.gpi}' expired."));
            }
        }
        else
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem, global::System.Exception>.NewError(pack.ErrorValue);
        }
    }

    /// <summary>
    /// Frees the slot held by this assignment (keyed by gqz) in the pack named gre. If that pack is
    /// no longer in the collection, nothing happens.
    /// </summary>
    internal static void releasePack(global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment assignment)
    {
        var foundPack = packs.TryGetPack(assignment.gre);
        if (foundPack is not null)
        {
            foundPack.Value.Release(assignment.gqz);
        }
    }

    /// <summary>
    /// Returns Some with the resulting assignment when the entry is kept or quarantined. Otherwise
    /// it returns whatever DeleteAssignment yields.
    /// </summary>
    internal static global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment> deleteUserOrMoveToQuarantine(global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Guid, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment> assignments, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs, global::Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository repo, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment assignment)
    {
        // An assignment that is already quarantined is returned as is, with no repository call and
        // no change to the dictionary.
        if (assignment.grn is global::Morph.Server.FSLogic.Models.DynamicLicensing.Quarantine.Quarantined)
        {
            return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>.Some(assignment);
        }
        else
        {
            var utcNow = global::System.DateTime.UtcNow;
            var scheduledDeletion = assignment.grj;
            if (scheduledDeletion is not null)
            {
                var scheduledDate = scheduledDeletion.Value;
                // A result below zero means the current time is still before the scheduled date
                // (grj). For example, with grj set to tomorrow the assignment goes to quarantine;
                // with grj set to yesterday, or exactly now, it is deleted.
                if (global::System.DateTime.Compare(utcNow, scheduledDate) < 0)
                {
                    // The repository returns the updated row, which goes back through
                    // fillAssigment so the dictionary entry reflects the quarantine.
                    var movedToQuarantine = repo.MoveToQuarantine(assignment.gqz, global::Microsoft.FSharp.Core.FSharpOption<global::System.DateTime>.Some(global::System.DateTime.UtcNow));
                    return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>.Some(global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.fillAssigment(assignments, repo, movedToQuarantine, packs));
                }
                else
                {
                    return global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.DeleteAssignment<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>(assignments, packs, repo, assignment);
                }
            }
            else
            {
                // With no scheduled date at all, the assignment is deleted directly rather than
                // quarantined.
                return global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.DeleteAssignment<global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>(assignments, packs, repo, assignment);
            }
        }
    }

    /// <summary>
    /// The duplicate-user check runs first, so a name that is already taken is reported even when
    /// the pack would also fail.
    /// </summary>
    internal static global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.Unit, global::System.Exception> prevalidateUserCreation(global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Guid, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment> assignments, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection packs, string userName, string packName)
    {
        // Any dictionary entry accepted by a UserNameMatcher built from userName counts as a
        // duplicate.
        if (global::Microsoft.FSharp.Collections.SeqModule.Exists<global::System.Collections.Generic.KeyValuePair<global::System.Guid, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>>(new global::App.Connectors.ComparisonHelpers.DynamicLicensingOperations.UserNameMatcher(userName), assignments))
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.Unit, global::System.Exception>.NewError(new global::System.Exception($"user '{userName}' already added"));
        }
        else
        {
            var packValidation = global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.validatePackForAssignation(global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.tryFindPackByNameAsResult(packs, packName));
            if (packValidation.IsOk)
            {
                // F# unit is null at runtime, so NewOk(null) is the Ok-with-unit result.
                return global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.Unit, global::System.Exception>.NewOk(null);
            }
            else
            {
                var ex = packValidation.ErrorValue;
                return global::Microsoft.FSharp.Core.FSharpResult<global::Microsoft.FSharp.Core.Unit, global::System.Exception>.NewError(ex);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole state from the repository for the given license details.
    /// </summary>
    internal static global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesData buildLicenseData(global::Morph.Server.FSLogic.Interfaces.IDynamicLicenseAssignmentsRepository repo, global::Morph.Server.FSLogic.Models.DynamicLicensing.LicenseFileDetails licenseFileDetails)
    {
        // Only the empty dictionary is kept from this throwaway data object; its empty details and
        // empty pack list are discarded.
        var assignments = new global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesData(global::Morph.Server.FSLogic.Models.DynamicLicensing.LicenseFileDetails.Empty(), new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.Guid, global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicenseAssignment>(), new global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection(global::System.Array.Empty<global::Morph.Engine.Licensing.Types.LicensePack>())).hri;
        // The pack collection is built from gqo of the incoming license details.
        var packs = new global::Morph.Server.FSLogic.Models.DynamicLicensing.DynamicUserLicensePackPackCollection(licenseFileDetails.gqo);
        // Rows are replayed in the order GetAllByUsageTimeline returns them. Because fillAssigment
        // upserts by gqz, a later row with the same key replaces an earlier one, and rows that
        // resolve as deleted are purged from the repository while they load.
        var dbRecords = repo.GetAllByUsageTimeline();
        int index = 0;
        for (; index < dbRecords.Length; index++)
        {
            var dbRecord = dbRecords[index];
            global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesService.fillAssigment(assignments, repo, dbRecord, packs);
        }

        // The result pairs the given license details with the rebuilt dictionary and pack
        // collection.
        return new global::Morph.Server.FSLogic.DynamicLicensing.DynamicUserLicensesData(licenseFileDetails, assignments, packs);
    }

    /// <summary>
    /// The token expires at whichever comes first: one day after the pack's gpk, or now plus the
    /// default token duration.
    /// </summary>
    internal static global::System.DateTime caluculateTokenExpirationDate(global::Morph.Server.FSLogic.Models.DynamicLicensing.LicensePackItem pack)
    {
        // ToUniversalTime converts values of Local or Unspecified kind from local time, while a
        // Utc value stays unchanged.
        long expiresOnTicks = pack.gpk.AddDays(1.0).ToUniversalTime().Ticks;
        long maxToTicks = global::System.DateTime.UtcNow.Add(global::Morph.Server.FSLogic.LicensingConfiguration.defaultTokenDuration).Ticks;
        // For example, if gpk plus one day falls ten days from now and defaultTokenDuration is
        // seven days, the token expires seven days from now. If gpk is today, it expires one day
        // after gpk.
        long expirationDateTicks = global::System.Math.Min(expiresOnTicks, maxToTicks);
        return new global::System.DateTime(expirationDateTicks, global::System.DateTimeKind.Utc);
    }
}
