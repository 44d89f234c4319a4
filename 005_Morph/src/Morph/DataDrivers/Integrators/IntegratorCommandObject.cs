using System.Net.Http;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>The body of a request to a remote API (and what it adds to the request address).</summary>
    public abstract class IntegratorCommandObject
    {
        /// <summary>Whether the request may be sent again after a failure (its body can be made anew).</summary>
        public abstract bool CanRetry { get; }

        /// <summary>The number of dataset rows this command carries (set by the mapper that built it).</summary>
        public int RowCount { get; set; }

        /// <summary>A body for one send; a sent body cannot be sent again.</summary>
        public abstract HttpContent CreateCommandContent();

        /// <summary>Lets the command change the address its context built (add a query, for instance).</summary>
        public virtual string OnAfterUriBuilt(string uri)
        {
            return uri;
        }
    }
}
