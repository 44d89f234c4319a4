/*
 * Lists every cookie held in a CookieContainer by reading, through reflection, its non-public
 * domain table and then each domain's sorted list of cookie collections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace Morph.DataDrivers.RestApi
{
    public static partial class CookieHelper
    {
        /// <summary>
        /// Lazy iterator: no reflection happens until the first MoveNext, and cookies are yielded
        /// domain by domain.
        /// </summary>
        public static IEnumerable<Cookie> GetAllCookies(this CookieContainer container)
        {
            // These are non-public field names of the runtime's CookieContainer and of its
            // per-domain entries, so the walk depends on that internal layout.
            const string TableFieldName = "m_domainTable";
            const string ListFieldName = "m_list";

            var domainTableField = container.GetType().GetField(TableFieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            var domainTable = (Hashtable)domainTableField.GetValue(container);

            foreach (DictionaryEntry entry in domainTable)
            {
                var listField = entry.Value.GetType().GetField(ListFieldName, BindingFlags.NonPublic | BindingFlags.Instance);
                var list = (SortedList)listField.GetValue(entry.Value);

                foreach (DictionaryEntry cookieEntry in list)
                {
                    var cookieCollection = (CookieCollection)cookieEntry.Value;
                    foreach (Cookie cookie in cookieCollection)
                    {
                        yield return cookie;
                    }
                }
            }
        }
    }
}
