/*
 * Enumerates every cookie held in a CookieContainer by reading its non-public fields through
 * reflection. It walks the domain table, then each domain entry's sorted list, then each cookie
 * collection in that list, yielding cookies lazily as it goes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace Morph.DataDrivers.RestApi
{
    public static partial class CookieHelper
    {
        public static IEnumerable<Cookie> GetAllCookies(this CookieContainer cookieContainer)
        {
            // The casts assume the container's internal field names and types match the runtime in
            // use; the lookup happens only when enumeration starts.
            var table = (Hashtable)cookieContainer.GetType().GetField("m_domainTable",
                BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cookieContainer);

            foreach (DictionaryEntry keyValuePair in table)
            {
                var m_list = (SortedList)keyValuePair.Value.GetType().GetField("m_list",
                    BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyValuePair.Value);

                foreach (DictionaryEntry cookieLIst in m_list)
                    foreach (Cookie cookie in (CookieCollection)cookieLIst.Value)
                        yield return cookie;
            }
        }
    }
}
