/*
 * Builds request commands whose input and output type are both T; the protected constructor makes
 * Create the only outside entry point.
 */
using Morph.DataDrivers.Integrators;

internal sealed class RequestServiceFactory<T> : RequestCommand<T, T>
{
    protected RequestServiceFactory(IntegratorRequestService requestService) : base(requestService)
    {
    }

    public static IIntegratorRequest<T, T> Create(IntegratorRequestService requestService)
    {
        return new RequestServiceFactory<T>(requestService);
    }
}
