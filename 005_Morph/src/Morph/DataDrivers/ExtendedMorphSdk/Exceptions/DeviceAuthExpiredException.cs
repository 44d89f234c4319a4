/*
 * Device-authorization error for the expired case; carries only a message.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public class DeviceAuthExpiredException : DeviceAuthException
    {
        public DeviceAuthExpiredException(string message) : base(message)
        {
        }
    }
}
