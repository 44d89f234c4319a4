/*
 * General dynamic-license error, built on the Morph client base exception and carrying only a
 * message.
 */
using Morph.Server.Sdk.Exceptions;

namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public class DynamicLicenseGeneralException : MorphClientBaseException
    {
        public DynamicLicenseGeneralException(string message) : base(message)
        {
        }
    }
}
