using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.ConstrainedExecution;

namespace Morph.DataDrivers.RestApi
{
    /// <summary>
    /// This helper class can extract cookies from a <see cref="CookieContainer"/>, which relies
    /// on internal implementation of <see cref="CookieContainer"/>.
    /// </summary>
    public static partial class CookieHelper
    {
        /// <summary>
        /// Extracts a list of cookies from a <see cref="CookieContainer"/>
        /// </summary>
        /// <param name="container">cookie container to extract cookies from</param>
        /// <returns>list of cookies</returns>
        public static IEnumerable<Cookie> getAllCookies(this CookieContainer container)
        {
            // Reads the non-public m_domainTable of CookieContainer by reflection. If GetField
            // finds no such field, GetValue is called on null and throws on the first enumeration.
            var table = (Hashtable)container.GetType().GetField("m_domainTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
            foreach (DictionaryEntry pair in table)
            {
                // Each domain entry holds a non-public SortedList field whose
                // values are CookieCollections.
                var domain = (SortedList)Array.Find(pair.Value.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic), f => f.FieldType == typeof(SortedList)).GetValue(pair.Value);
                foreach (var cookies in domain.Values)
                {
                    foreach (Cookie cookie in (CookieCollection)cookies)
                    {
                        yield return cookie;
                    }
                }
            }
        }
    }
}
