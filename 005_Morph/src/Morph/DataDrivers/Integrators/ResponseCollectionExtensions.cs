using System.Collections.Generic;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Brings request results to one form, the list of all responses: a single response becomes a list
    /// of one (none for a missing response), and the responses of a paged request, which holds every page
    /// already, stay as they are.
    /// </summary>
    public static class ResponseCollectionExtensions
    {
        public static IList<T> CollectAllNext<T>(this T response)
        {
            return response == null ? new List<T>() : new List<T> { response };
        }

        public static IList<T> CollectAllNext<T>(this IList<T> responses)
        {
            return responses ?? new List<T>();
        }
    }
}
