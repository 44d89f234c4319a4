// Stand-in for the calls of the maker's web service (BridaRen: the vendor's licensing, trial, mail-list and
// sales service) that the tree's client (005 Morph/DataDrivers/BridaRen/BridaRenWebApiClient.cs) does not hold:
// the ping, the trial key request, the mail-list subscription, the sales callback and the recommendation. The
// service is outside this tree and how these calls reach it stands nowhere, so each one REFUSES: it throws
// ExternalServiceUnreachableException (the module's error for a service that cannot be reached), which the
// desktop's callers show as a failed request. It sends nothing anywhere, and no trial key or licence is made.
using System.Threading;
using System.Threading.Tasks;

using Morph.DataDrivers.BridaRen.Dto;

namespace Morph.DataDrivers.BridaRen;

public partial class BridaRenWebApiClient
{
    private const string ServiceNotAvailable = "The licensing service is not available.";

    public Task PingAsync(CancellationToken cancellationToken) =>
        Task.FromException(new ExternalServiceUnreachableException(ServiceNotAvailable));

    public Task<TrialLicenseResponseDto> LicensesRequestTrialAsync(TrialLicenseRequestDto request, CancellationToken cancellationToken) =>
        Task.FromException<TrialLicenseResponseDto>(new ExternalServiceUnreachableException(ServiceNotAvailable));

    public Task MaillistsSubscribe(MaillistSubscribeRequestDto request, CancellationToken cancellationToken) =>
        Task.FromException(new ExternalServiceUnreachableException(ServiceNotAvailable));

    public Task SubmitNewRecommendation(NewRecommendationRequestDto request, CancellationToken cancellationToken) =>
        Task.FromException(new ExternalServiceUnreachableException(ServiceNotAvailable));

    public Task<CustomerRequestSalesCallbackResponseDto> RequestSalesCallbackAsync(
        CustomerRequestSalesCallbackRequestDto request, CancellationToken cancellationToken) =>
        Task.FromException<CustomerRequestSalesCallbackResponseDto>(new ExternalServiceUnreachableException(ServiceNotAvailable));
}
