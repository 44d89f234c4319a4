using System.Linq;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// Simple paging model
    /// </summary>
    public class PagingConfiguration
    {
        /// <summary>
        /// Take this number of elements (e.g. magnitude of the page)
        /// </summary>
        public int Limit { get; }

        /// <summary>
        /// Skip this number of elements from the start
        /// </summary>
        public int Skip { get; }

        /// <summary>
        /// Create new insstance
        /// </summary>
        /// <param name="limit">Take this number of elements (e.g. magnitude of the page)</param>
        /// <param name="skip">Skip this number of elements</param>
        public PagingConfiguration(int limit, int skip)
        {
            // Neither value is range-checked; negative or zero values are stored as given.
            Limit = limit;
            Skip = skip;
        }
    }
}
