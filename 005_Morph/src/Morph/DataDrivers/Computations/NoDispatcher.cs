/*
 * Implements IDispatcher by running each action at once on the calling thread, shared through one
 * static instance.
 */
namespace Morph.DataDrivers.Computations;

using Morph.FSContracts;

public class NoDispatcher : IDispatcher
{
    private static readonly NoDispatcher instance = new NoDispatcher();

    public static NoDispatcher Instance
    {
        get
        {
            return instance;
        }
    }

    public void BeginInvoke(Action action)
    {
        action();
    }
}
