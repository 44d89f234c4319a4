/*
 * Declares lookup of a throttle instance keyed by any scope object.
 */
namespace Morph.DataDrivers.Common.Throttle
{
    public interface IThrottleFactory
    {
        IThrottle GetThrottle(object scope);
    }
}
