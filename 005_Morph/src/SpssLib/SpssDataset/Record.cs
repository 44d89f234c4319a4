namespace SpssLib.SpssDataset
{
    /// <summary>
    /// Represents a spss file record (one observation)
    /// </summary>
    public class Record
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of Record
        /// </summary>
        /// <param name="data">The data</param>
        internal Record(object[] data)
        {
            // The array is stored as given, not copied, so later changes to it show through this
            // record.
            this.Data = data;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The array of values
        /// </summary>
        public object[] Data { get; }

        /// <summary>
        /// Gets the <see cref="Object"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the variable</param>
        /// <returns>
        /// The value on the index position
        /// </returns>
        public object this[int index]
        {
            // An index outside the array throws IndexOutOfRangeException.
            get { return this.Data[index]; }
        }

        /// <summary>
        /// Gets the <see cref="System.Object" /> with the specified variable.
        /// </summary>
        /// <param name="variable">The variable</param>
        /// <returns>The recorded value</returns>
        public object this[Variable variable]
        {
            // This relies on Variable.Index matching the variable's position in Data.
            get { return this[variable.Index]; }
        }

        /// <summary>
        /// Gets the value as typed
        /// </summary>
        /// <param name="variable">The variable</param>
        /// <returns>The typed value</returns>
        public object GetValue(Variable variable)
        {
            // The raw stored value is handed to the variable to convert to its typed form.
            object value = this[variable];
            return variable.GetValue(value);
        }

        #endregion
    }
}
