using System.Reflection;

namespace Morph.Tests;

// A service a test does not look at (a server logger, a factory it never reaches): DispatchProxy.Create<T, Nothing>()
// answers every call with null.
public class Nothing : DispatchProxy
{
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
}
