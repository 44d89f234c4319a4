/*
 * Lists every cookie in a CookieContainer by reading its private fields through reflection,
 * walking domains, then paths, then the cookies stored under each path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace Morph.DataDrivers.RestApi
{
    public static partial class CookieHelper
    {
        public static IEnumerable<Cookie> GetAllCookies(this CookieContainer c)
        {
            // Relies on the private field name m_domainTable; if GetField finds no such field it
            // returns null and the GetValue call throws.
            Hashtable domainTable = (Hashtable) c.GetType().GetField("m_domainTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
            
            foreach (DictionaryEntry element in domainTable)
            {
                // Each domain entry holds a private SortedList keyed by path, whose values are
                // CookieCollections.
                SortedList pathList = (SortedList) element.Value.GetType().GetField("m_list", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(element.Value);
                
                foreach (var entry in pathList)
                {
                    var cl = (CookieCollection) ((DictionaryEntry) entry).Value;
                    foreach (Cookie fc in cl)
                    {
                        yield return fc;
                    }
                }
            }
        }
    }
}
