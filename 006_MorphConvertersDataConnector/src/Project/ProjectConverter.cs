using System;
using System.Reflection;

namespace Morph.Converters.Project;

/// <summary>
/// Helpers the document converters share.
/// </summary>
public static class ProjectConverter
{
    /// <summary>
    /// Invokes the public static method of the given name on the type with the given arguments and
    /// returns its result. A missing method throws a MissingMethodException; an exception the
    /// method throws is rethrown as it is.
    /// </summary>
    public static object? InvokeStatic(Type type, string methodName, params object[] args)
    {
        var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static)
            ?? throw new MissingMethodException(type.FullName, methodName);
        try
        {
            return method.Invoke(null, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}
