namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Http request header item
    /// </summary>
    public class FrequentHeader
    {
        private readonly string _name;
        private readonly string[] _values;
        private readonly string _helpUrl;

        /// <summary>
        /// Create instance of header type
        /// </summary>
        /// <param name="name">header name to display</param>
        /// <param name="values">values, which cannot be deleted by the user</param>
        public FrequentHeader(string name, string[] values, string helpUrl)
        {
            // All three arguments are required; empty strings and empty arrays are still accepted.
            this._name = name ?? throw new ArgumentNullException(nameof(name));
            this._values = values ?? throw new ArgumentNullException(nameof(values));
            this._helpUrl = helpUrl ?? throw new ArgumentNullException(nameof(helpUrl));
        }

        /// <summary>
        /// header name
        /// </summary>
        public string Name => this._name;

        /// <summary>
        /// list of header values not to be deleted
        /// </summary>
        public string[] Values => this._values;

        /// <summary>
        /// Url to more detailed description of header
        /// </summary>
        public string HelpUrl => this._helpUrl;
    }
}
