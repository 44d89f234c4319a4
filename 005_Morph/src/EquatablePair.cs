/*
 * An immutable pair that compares by value. Equality applies the default equality comparer of each
 * type argument to each component, and the hash is built from both component hashes, so pairs that
 * are equal also hash the same. ToString formats both parts with a looked-up format string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class EquatablePair<T0, T1> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public EquatablePair(T0 first, T1 second) {
        this.first = first;
        this.second = second;
    }

    public T0 First() {
        return first;
    }

    public T1 Second() {
        return second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj) {
        // The cast yields null for any other type, including a pair with different type arguments,
        // so such objects are never equal to this one.
        EquatablePair<T0, T1> other = obj as EquatablePair<T0, T1>;
        return ReferenceEquals(this, other)
            || other != null
            && EqualityComparer<T0>.Default.Equals(first, other.first)
            && EqualityComparer<T1>.Default.Equals(second, other.second);
    }

    [DebuggerHidden]
    public override int GetHashCode() {
        return (1658074423 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
    }

    [DebuggerHidden]
    public override string ToString() {
        // Either component may be null; its text is then passed to the format as null.
        return string.Format((IFormatProvider)null, StringResolver.Lookup(-1523343502), first?.ToString(), second?.ToString());
    }
}
