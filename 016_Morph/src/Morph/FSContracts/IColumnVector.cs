namespace Morph.FSContracts
{
    /// <summary>
    /// Represents an immutable vector of int-indexed values, generally used to represent dates, times,
    /// or codes in a record or similar structure.
    /// </summary>
    public interface IColumnVector
    {
        /// <summary>Returns the count of defined data items in this IColumnVector</summary>
        int Length { get; }

        /// <summary>Returns the value corresponding to the passed index.</summary>
        int this[int index] { get; }
    }

    /// <summary>
    /// Use this interface to create an IColumnVector object efficiently.<br />
    /// Use of this type does not require constructing an intermediate array.<br />
    /// Intended use:<br />
    /// builder.Add(value) for each value, then builder.ToColumnVector()<br />
    /// </summary>
    public interface IColumnVectorBuilder
    {
        /// <summary>Appends a new data point, equal to the passed int, to the new IColumnVector</summary>
        void Add(int index);

        /// <summary>Returns the count of data points already added to this Builder's result.</summary>
        int GetCount();

        /// <summary>Gets or sets the number of data points which can be held in this builder without reallocating. May be expanded on Add.</summary>
        int Capacity { get; set; }

        /// <summary>Returns the value corresponding to the passed index of the currently built IColumnVector</summary>
        int this[int index] { get; }

        /// <summary>Converts contents of this builder into an immutable IColumnVector.</summary>
        IColumnVector ToColumnVector();
    }
}
