/*
 * A feature initialization error built from a message, passing "Generic" and null to the base.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public sealed class SftpServerFeatureGenericException : FeatureInitializationException
{
    public SftpServerFeatureGenericException(string message) : base("Generic", message, null)
    {
    }
}
