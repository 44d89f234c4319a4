/*
 * Builds a license dashboard from dynamic user license and consumer space license snapshots, and
 * pre-validates candidate license files. Each async entry point hands this service to a workflow
 * object and runs it as a Task through Ply's TplPrimitives. The workflows receive the whole
 * instance, so they can reach its internal dependency fields and build methods. The build methods
 * are pure transformations of the snapshots or file details they are given, except that license
 * details also query the refresh evaluator.
 */
namespace Morph.Server.FSLogic.DynamicLicensing;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using App.Connectors;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.Server.FSLogic.Models.DynamicLicensing;

public class DynamicLicenseDashboardService(IDynamicUserLicensesService dynamicLicensesService, ICachedLicenseFileCanRefreshEvaluator cachedLicenseFileCanRefreshEvaluator, IDynamicConsumerSpacesLicensesService advancedSpaceLicenseService) : IDynamicLicensingDashboardService {
    /// <summary>
    /// Kept internal rather than private because the workflow objects get this instance and not the
    /// individual dependencies.
    /// </summary>
    internal IDynamicUserLicensesService dynamicLicensesService = dynamicLicensesService;
    internal ICachedLicenseFileCanRefreshEvaluator cachedLicenseFileCanRefreshEvaluator = cachedLicenseFileCanRefreshEvaluator;
    internal IDynamicConsumerSpacesLicensesService advancedSpaceLicenseService = advancedSpaceLicenseService;

    /// <summary>
    /// A new workflow is created per call, so calls share no workflow state, only this service's
    /// fields.
    /// </summary>
    public Task<LicensesDashboard> GetLicensesDashboardAsync(ListAssignmentsRequest request) =>
        TplPrimitives.runAsTask<LicensesDashboard>(new DashboardLicensesWorkflow(this));

    internal Task<FSharpResult<string[], string[]>> ValidateSpaceLicense(LicenseFileDetails anotherFile) =>
        TplPrimitives.runAsTask<FSharpResult<string[], string[]>>(new ValidateSpaceLicenseWorkflow(this, anotherFile));

    public Task<FSharpResult<LicensePrevalidationResult, Exception>> PreValidateLicenseFileAsync(LicenseFileDetails anotherFile) =>
        TplPrimitives.runAsTask<FSharpResult<LicensePrevalidationResult, Exception>>(new PreValidateLicenseFileWorkflow(this, anotherFile));

    internal DynamicUserLicensesPart buildDynamicLicensePart(DynamicLicensesSnapshot dynamicLicensesSnapshot) {
        var formatErrorText = LicensePackErrorTextFormatter.Instance;

        // Pack summaries are grouped from this filtered list, so items rejected by the filter
        // never reach any summary.
        var metricsUsingJustInUseFileList =
            dynamicLicensesSnapshot.DynamicLicenseWrappersPackItemMetrics
            .Where(UserLicensePackItemFilter.Instance.Invoke)
            .OrderBy(UserLicensePackItemDateSelector.Instance.Invoke)
            .ToArray();

        // Ordinal ordering compares raw character codes, so the keys "Bob" and "alice" sort as
        // "Bob", "alice", because uppercase letters have lower codes than lowercase ones.
        var dynamicLicenseAssignments =
            dynamicLicensesSnapshot.DynamicLicenseAssignments
            .OrderBy(UserLicenseAssignmentKeySelector.Instance.Invoke, StringComparer.Ordinal)
            .ToArray();

        // Missing-license errors always come before expired ones, because the two groups are
        // concatenated in that order.
        var errors =
            new[] {
                ComparisonHelpers.CollectAssignmentErrors<string>(dynamicLicenseAssignments, MissingLicenseAssignmentSelector.Instance, formatErrorText, "missing"),
                ComparisonHelpers.CollectAssignmentErrors<string>(dynamicLicenseAssignments, ExpiredLicenseAssignmentSelector.Instance, formatErrorText, "expired")
            }
            .SelectMany(x => x)
            .ToArray();

        // Each group produces one summary, so the number of summaries equals the number of
        // distinct license types among the filtered items.
        var packSummaries =
            metricsUsingJustInUseFileList
            .GroupBy(PackItemLicenseTypeSelector.Instance.Invoke)
            .Select(LicensePackSummaryProjection.Instance.Invoke)
            .ToArray();

        return new DynamicUserLicensesPart(dynamicLicenseAssignments, metricsUsingJustInUseFileList, packSummaries, errors);
    }

    /// <summary>
    /// Space assignments are sorted by key with ordinal comparison, and pack item metrics are
    /// sorted by their date selector.
    /// </summary>
    internal AdvancedSpacesPart buildAdvancedSpaceLicensePart(ConsumerSpacesLicensesSnapshot advancedSpaceLicensesSnapshot) {
        var spaceAssignments =
            advancedSpaceLicensesSnapshot.ConsumerSpaceLicenseAssignments
            .OrderBy(ConsumerSpaceLicenseKeySelector.Instance.Invoke, StringComparer.Ordinal)
            .ToArray();

        var packItems =
            advancedSpaceLicensesSnapshot.ConsumerSpacesLicensePackItemMetrics
            .OrderBy(ConsumerSpacePackItemDateSelector.Instance.Invoke)
            .ToArray();

        // When any pack item matches the problem predicate, the warnings come out empty and the
        // wrong packs are not inspected at all. Only when no item matches are the wrong packs
        // filtered and mapped to errors.
        var validationWarnings =
            advancedSpaceLicensesSnapshot.ConsumerSpacesLicensePackItems.Any(HasConsumerSpacePackItemProblem.Instance.Invoke)
                ? Array.Empty<LicensePackError>()
                : advancedSpaceLicensesSnapshot.WrongConsumerSpacePacks
                    .Where(WrongConsumerSpacePackFilter.Instance.Invoke)
                    .Select(WrongConsumerSpacePackErrorMapper.Instance.Invoke)
                    .ToArray();

        return new AdvancedSpacesPart(spaceAssignments, packItems, validationWarnings);
    }

    internal InstalledLicenseDetails buildLicenseDetails(LicenseFileDetails licenseFileDetails) {
        // Both the error result and the fallback free license become an error message, and only a
        // real license yields license info. Any other case makes the switch throw
        // SwitchExpressionException.
        var licenseSetup =
            licenseFileDetails.LicenseResult switch {
                LicenseResultForClients.Error err =>
                    FSharpResult<string, string>.NewError(LicensingHelpers.GetErrorMessage(err.Item)),
                LicenseResultForClients.FallbackFreeLicense err =>
                    FSharpResult<string, string>.NewError(LicensingHelpers.GetErrorMessage(err.Item)),
                LicenseResultForClients.License license =>
                    FSharpResult<string, string>.NewOk(LicensingHelpers.GetLicenseInfo(license.Item.LicenseDetails)),
            };

        // The refresh check is evaluated again each time details are built, so its answer is not
        // cached here.
        return new InstalledLicenseDetails(
            licenseFileDetails.CustomerId,
            licenseSetup,
            cachedLicenseFileCanRefreshEvaluator.EvaluateCanRefreshCurrentLicenseKey());
    }
}
