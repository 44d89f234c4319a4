/*
 * Lists every cookie in a CookieContainer by reading its private fields through reflection,
 * walking the per-domain table and then each domain's sorted list of cookie collections.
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
			var domains = (Hashtable)c.GetType().GetField("m_domainTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);

			foreach (DictionaryEntry domain in domains)
			{
				var sortList = (SortedList)domain.Value.GetType().GetField("m_list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(domain.Value);
				foreach (DictionaryEntry entry in sortList)
				{
					var collection = (CookieCollection)entry.Value;
					foreach (Cookie cook in collection)
					{
						// Yielded lazily, so the reflection reads run only once enumeration
						// starts.
						yield return cook;
					}
				}
			}
		}
	}
}
