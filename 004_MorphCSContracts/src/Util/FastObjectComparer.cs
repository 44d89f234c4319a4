/*
 * Orders objects by one property read through a FastPropertyGetter, ascending or descending, and
 * can break ties with a second property.
 */
using System;
using System.Collections;

namespace Morph.CSContracts.Util;

public class FastObjectComparer : IComparer {
    private readonly FastPropertyGetter m_Getter;
    private readonly bool m_IsDescending;
    private readonly string m_PropertyName = string.Empty;
    private readonly string m_FallbackPropertyName = string.Empty;

    public FastObjectComparer(string propertyName, FastPropertyGetter propertyGetter,
        bool descendingOrder, string fallbackPropertyName = "") {
        m_PropertyName = propertyName;
        m_FallbackPropertyName = fallbackPropertyName;
        m_Getter = propertyGetter;
        m_IsDescending = descendingOrder;
    }


    public int Compare(object? obj1, object? obj2) {
        var Arg1 = m_Getter.Get(obj1!, m_PropertyName) as IComparable;
        var Arg2 = m_Getter.Get(obj2!, m_PropertyName) as IComparable;

        // Null or non-comparable values sort first when ascending and last when descending; when
        // both sides are such values, the order is left to the fallback property.
        if (Arg1 is null && Arg2 is null)
            return CompareTo(obj1!, obj2!);
            
        if (Arg1 is null)
            return m_IsDescending ? 1 : -1;
        
        if (Arg2 is null)
            return m_IsDescending ? -1 : 1;

        var Result = Arg1.CompareTo(Arg2);

        // Equal primary values go to the fallback, which applies the descending flip itself, so
        // only a nonzero primary result is negated here: 3 versus 5 gives -1, or 1 when
        // descending.
        if (Result == 0)
            Result = CompareTo(obj1!, obj2!);
        else if (m_IsDescending)
            Result *= -1;

        return Result;
    }

    private int CompareTo(object? obj1, object? obj2) {
        // The fallback is skipped when it is empty or names the primary property, so ties then
        // return 0.
        if (!string.IsNullOrEmpty(m_FallbackPropertyName) && m_FallbackPropertyName != m_PropertyName) {
            var Arg1 = m_Getter.Get(obj1!, m_FallbackPropertyName) as IComparable;
            var Arg2 = m_Getter.Get(obj2!, m_FallbackPropertyName) as IComparable;
            if (Arg1 is null)
                return Arg2 is null ? 0 : (m_IsDescending ? 1 : -1);
            var Result = Arg1.CompareTo(Arg2);
            if (m_IsDescending)
                Result *= -1;
            return Result;
        }
        return 0;
    }
}
