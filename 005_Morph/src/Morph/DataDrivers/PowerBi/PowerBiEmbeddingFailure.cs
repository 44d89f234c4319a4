/*
 * Lists the kinds of failure that a Power BI embedding attempt can report.
 */
using System.Net.Http;

namespace Morph.DataDrivers.PowerBi
{
    public enum PowerBiEmbeddingFailure
    {
        ConfigurationInvalid,
        ConnectorAuthorizationRequired,
        Rejected,
        Unavailable,
        Error
    }
}
