/*
 * Fluent OAuth configuration; WithAccessTokenResilience sets the retry attempts and returns the
 * builder.
 */
namespace Morph.DataDrivers.Integrators
{
    public interface IOAuthConfigBuilder
    {
        IOAuthConfigBuilder WithAccessTokenResilience(int retryAttempts);
    }
}
