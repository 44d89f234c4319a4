using System.Collections.Generic;

/// <summary>
/// Creates an immutable tuple of values of the two types.
/// </summary>
/// <typeparam name="T0">Type of the first value in the tuple.</typeparam>
/// <typeparam name="T1">Type of the second value in the tuple.</typeparam>
sealed class Pair<T0, T1> {
	private readonly T0 first;
	private readonly T1 second;

	/// <summary>
	/// Gets the first value in the tuple.
	/// </summary>
	/// <returns>Value that was passed to the constructor as the first argument.</returns>
	public T0 GetFirst() {
		return first;
	}

	/// <summary>
	/// Gets the second value in the tuple.
	/// </summary>
	/// <returns>Value that was passed to the constructor as the second argument.</returns>
	public T1 GetSecond() {
		return second;
	}

	/// <summary>
	/// Creates an immutable tuple of values of the two types.
	/// </summary>
	/// <param name="item1">Value to be stored as the first value of the tuple.</param>
	/// <param name="item2">Value to be stored as the second value of the tuple.</param>
	public Pair(T0 item1, T1 item2) {
		this.first = item1;
		this.second = item2;
	}

	/// <summary>
	/// Determines whether both values of the tuples are equal.
	/// </summary>
	public override bool Equals(object obj) {
		var other = obj as Pair<T0, T1>;
		// An object of another type, or null, gives other == null and so false. Values are
		// compared with the default comparers of their types.
		return ReferenceEquals(this, other) || other != null
			&& EqualityComparer<T0>.Default.Equals(this.first, other.first)
			&& EqualityComparer<T1>.Default.Equals(this.second, other.second);
	}

	/// <summary>
	/// Returns a hash code combining both values of the tuple.
	/// </summary>
	public override int GetHashCode() {
		// Mixes the first hash through a seed and multiplier before adding the second, so swapping
		// the two values usually changes the result. The arithmetic wraps on overflow because the
		// code is unchecked by default.
		return (1592834594 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295
			+ EqualityComparer<T1>.Default.GetHashCode(this.second);
	}

	/// <summary>
	/// Returns textual representation of the tuple.
	/// </summary>
	/// <returns>Value of the tuple rendered as a string.</returns>
	public override string ToString() {
		return string.Format("({0}; {1})", this.first, this.second);
	}
}
