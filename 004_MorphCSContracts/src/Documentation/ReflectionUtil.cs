using System;
using System.IO;
using System.Reflection;

namespace Morph.CSContracts.Util;

/// <summary>
/// Reads resources embedded in an assembly and calls members that are not public.
/// </summary>
public static class ReflectionUtil
{
    /// <summary>
    /// The text of the embedded resource of the given full name (default namespace, folders and file name
    /// joined by dots), read as UTF-8; null when the assembly holds no resource of that name.
    /// </summary>
    public static string GetEmbeddedResourceString(Assembly assembly, string resourceName)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return null;
        }
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// The bytes of the embedded resource of the given full name; null when the assembly holds no resource of
    /// that name.
    /// </summary>
    public static byte[] GetEmbeddedResourceBytes(Assembly assembly, string resourceName)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return null;
        }
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>
    /// Invokes the non-public instance method of the given name that the given type declares, on the
    /// target, with the given arguments; returns its result. A missing method throws a
    /// MissingMethodException; an exception the method throws is rethrown as it is.
    /// </summary>
    public static object InvokePrivateInstanceMethod(object target, string methodName, Type type, object[] args)
    {
        var method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            ?? throw new MissingMethodException(type.FullName, methodName);
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    /// <summary>
    /// Invokes the instance method of the given name (public or not, declared by the target's type or a base
    /// type) that takes as many parameters as <paramref name="args"/> holds (none for null), on the target;
    /// returns its result. A missing method throws a MissingMethodException; an exception the method throws
    /// is rethrown as it is.
    /// </summary>
    public static object InvokeInstanceMethod(object target, string methodName, object[] args)
    {
        int count = args?.Length ?? 0;
        MethodInfo method = null;
        for (var type = target.GetType(); type != null && method == null; type = type.BaseType)
        {
            foreach (var candidate in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (candidate.Name == methodName && candidate.GetParameters().Length == count)
                {
                    method = candidate;
                    break;
                }
            }
        }
        if (method == null)
        {
            throw new MissingMethodException(target.GetType().FullName, methodName);
        }
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    /// <summary>
    /// The value of the public instance property of the given name on the item (declared by its type or a
    /// base type); null for a null item. A missing property throws a MissingMemberException.
    /// </summary>
    public static object GetPropertyValue(object item, string propertyName)
    {
        if (item == null)
        {
            return null;
        }
        return FindProperty(item, propertyName).GetValue(item);
    }

    /// <summary>
    /// The value of the public instance property of the given name, as the given type (the desktop's recent-items
    /// managers read their lists from the configuration so); default for a null item or a value of another type.
    /// </summary>
    public static T GetPropertyValue<T>(object item, string propertyName)
    {
        return GetPropertyValue(item, propertyName) is T value ? value : default;
    }

    /// <summary>
    /// Sets the public instance property (or field) of the given name (or display title) on the target to the value. A
    /// missing property throws a MissingMemberException; an exception the setter throws is rethrown as it is.
    /// </summary>
    public static void SetPropertyValue(object target, string propertyName, object value)
    {
        // Editors record some changes under the property's display title, its words spaced ("Script path" for
        // ScriptPath); such a title names the property too.
        var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
            ?? target.GetType().GetProperty(propertyName.Replace(" ", string.Empty), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        // A few settings are public fields (ImportSqlAction.FileDataConnectorDefinition); their changes are set back so too.
        if (property == null && target.GetType().GetField(propertyName, BindingFlags.Public | BindingFlags.Instance) is FieldInfo field)
        {
            field.SetValue(target, value);
            return;
        }
        property ??= FindProperty(target, propertyName);
        try
        {
            property.SetValue(target, value);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    private static PropertyInfo FindProperty(object target, string propertyName)
    {
        return target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
            ?? throw new MissingMemberException(target.GetType().FullName, propertyName);
    }
}
