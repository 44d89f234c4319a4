/*
 * Abstract base for device authorization errors; the expired, failed and pending subclasses can be
 * caught through it.
 */
using Morph.Server.Sdk.Exceptions;

namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions {

    public abstract class DeviceAuthException : MorphClientBaseException
  {
    protected DeviceAuthException(string message)
      : base(message) {
    }
  }
}
