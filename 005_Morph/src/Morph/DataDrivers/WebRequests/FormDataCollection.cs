namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Multipart Form Data Body. 
    /// </summary>
    public sealed class FormDataCollection
    {
        /// <summary>
        /// Items keep the order they were added in, and duplicate names are allowed.
        /// </summary>
        private List<FormDataItem> values = new List<FormDataItem>();

        /// <summary>
        /// Semi-immutable Multipart Form Data Body.
        /// </summary>
        public FormDataCollection()
        {
        }

        /// <summary>
        /// Add form data item
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void Add(FormDataItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Null items are rejected, so enumerating the values never yields null.
            this.values.Add(item);
        }

        /// <summary>
        /// Read items
        /// </summary>
        public IEnumerable<FormDataItem> GetValues()
        {
            // The live list is returned, so items added later appear to anyone still enumerating
            // it.
            return this.values;
        }
    }
}
