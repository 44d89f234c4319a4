/*
 * Device-authorization error for the failed case; carries only a message.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public class DeviceAuthFailedException : DeviceAuthException
    {
        public DeviceAuthFailedException(string message) : base(message)
        {
        }
    }
}
