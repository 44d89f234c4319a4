/*
 * Compiles one delegate per public property with a public setter, so values can be assigned by
 * name, with both the target and the value passed as object.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Morph.CSContracts.Util;

public class FastPropertySetter {
    private delegate void Del(object p0, object p1);

    private System.Collections.Generic.Dictionary<string, Del> m_Setters = new();

    public FastPropertySetter(Type type) {
        foreach (var Info in type.GetProperties()) {
            if (Info.GetSetMethod() is not null)
                m_Setters.Add(Info.Name, GenerateMethod(Info));
        }
    }

    public void Set(object obj, string propertyName, object value) {
        m_Setters[propertyName].Invoke(obj, value);
    }

    private static Del GenerateMethod(PropertyInfo info)
    {
        var Method = info.GetSetMethod()!;
        var DynMethod = new DynamicMethod(string.Empty, returnType: null, new Type[ ] { typeof(object), typeof(object) },
            Method.DeclaringType!.Module);
        var ILGen = DynMethod.GetILGenerator();

        var Parm = Method.GetParameters()[0].ParameterType;
        ILGen.Emit(OpCodes.Ldarg_0);
        // For a struct, unbox yields a pointer into the boxed object, so the assignment changes
        // that box rather than a copy; class instances are passed without a cast.
        if (Method.DeclaringType.IsValueType)
            ILGen.Emit(OpCodes.Unbox, Method.DeclaringType);
        ILGen.Emit(OpCodes.Ldarg_1);
        // Value-type arguments are unboxed to the setter's parameter type; reference arguments
        // pass through as they are.
        if (Parm.IsValueType)
            ILGen.Emit(OpCodes.Unbox_Any, Parm);
        ILGen.EmitCall(Method.DeclaringType.IsValueType ? OpCodes.Call : OpCodes.Callvirt, Method, null);
        ILGen.Emit(OpCodes.Ret);
        return (Del)DynMethod.CreateDelegate(typeof(Del))!;
    }
}
