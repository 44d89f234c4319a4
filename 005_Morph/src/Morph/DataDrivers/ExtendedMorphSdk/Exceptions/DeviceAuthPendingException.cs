/*
 * Device-authorization error for the pending case; carries only a message.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public class DeviceAuthPendingException : DeviceAuthException
    {
        public DeviceAuthPendingException(string message) : base(message)
        {
        }
    }
}
