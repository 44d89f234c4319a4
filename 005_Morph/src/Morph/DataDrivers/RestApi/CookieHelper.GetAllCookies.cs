/*
 * Lists every cookie in a CookieContainer by reading its non-public fields through reflection: the
 * domain hashtable, then each entry's sorted list, whose values are CookieCollections. Nothing is
 * read until enumeration begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace Morph.DataDrivers.RestApi
{
    public static partial class CookieHelper
    {
        public static IEnumerable<Cookie> GetAllCookies(this CookieContainer c)
        {
            // GetField returns null when no such field exists, and the GetValue call then throws.
            Hashtable k = (Hashtable)c.GetType().GetField("m_domainTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);

            foreach (DictionaryEntry element in k)
            {
                SortedList sl = (SortedList)element.Value.GetType().GetField("m_list", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(element.Value);

                foreach (DictionaryEntry e in sl)
                {
                    var cookieColletion = (CookieCollection)e.Value;

                    foreach(Cookie cookie in cookieColletion)
                    {
                        yield return cookie;
                    }
                }
            }
        }
    }
}
