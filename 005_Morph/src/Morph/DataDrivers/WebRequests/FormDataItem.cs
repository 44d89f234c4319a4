using System;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Represents a data item for file uploading using POST method
    /// </summary>
    public class FormDataItem
    {
        private readonly string _name;
        private readonly string _value;

        /// <summary>
        /// Empty strings are allowed for both name and value; only null is rejected.
        /// </summary>
        public FormDataItem(string name, string value)
        {
            this._name = name ?? throw new ArgumentNullException(nameof(name));
            this._value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// field name
        /// </summary>
        public string Name => this._name;

        /// <summary>
        /// field value
        /// </summary>
        public string Value => this._value;
    }
}
