/*
 * Compiles one delegate per public property with a public getter when the object is built, so
 * later reads by name avoid reflection invocation and return the value as object.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Morph.CSContracts.Util;

public class FastPropertyGetter {
    private delegate object Del(object p0);

    private System.Collections.Generic.Dictionary<string, Del> m_Getters = new();

    public FastPropertyGetter(Type type) {
        foreach (var Info in type.GetProperties()) {
            if (Info.GetGetMethod() is not null)
                m_Getters.Add(Info.Name, GenerateMethod(Info));
        }
    }

    public object Get(object obj, string propertyName) {
        // A name without a compiled getter throws KeyNotFoundException from the dictionary.
        return m_Getters[propertyName].Invoke(obj);
    }

    private static Del GenerateMethod(PropertyInfo info)
    {
        var Method = info.GetGetMethod()!;
        var DynMethod = new DynamicMethod(string.Empty, typeof(object), new Type[ ] { typeof(object) },
            Method.DeclaringType!.Module);
        var ILGen = DynMethod.GetILGenerator();

        ILGen.DeclareLocal(typeof(object));
        ILGen.Emit(OpCodes.Ldarg_0);
        // The emitted body casts a class instance or unboxes a struct to reach the getter, then
        // boxes value-type results so that every property fits the object return type.
        if (info.DeclaringType!.IsClass)
            ILGen.Emit(OpCodes.Castclass, info.DeclaringType);
        else
            ILGen.Emit(OpCodes.Unbox, info.DeclaringType);
        ILGen.EmitCall(OpCodes.Callvirt, Method, null);
        
        if (info.PropertyType.IsValueType)
            ILGen.Emit(OpCodes.Box, info.PropertyType);
            
        ILGen.Emit(OpCodes.Ret);
        return (Del)DynMethod.CreateDelegate(typeof(Del));
    }
}
