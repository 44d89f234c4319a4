/*
 * Walks a CookieContainer's private fields by reflection: it reads the domain hashtable, then each
 * domain's sorted list, and lazily yields every Cookie held in each stored CookieCollection.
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
		/// Provides an enumerator for all cookies of the given cookie container
		/// </summary>
		public static IEnumerable<Cookie> GetAllCookiesEnumerable(CookieContainer cookieContainer)
		{
			Hashtable table = (Hashtable) cookieContainer.GetType().GetField("m_domainTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cookieContainer);


			foreach (DictionaryEntry element in table)
			{
				// Each domain entry's value holds its own private m_list, a SortedList whose
				// values are the cookie collections.
				SortedList domain_table = (SortedList) element.Value.GetType().GetField("m_list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element.Value);
				foreach (DictionaryEntry e in domain_table)
				{
					var cookiesCollection = (CookieCollection) e.Value;
					foreach (Cookie c in cookiesCollection)
					{
						yield return c;
					}
				}
			}
		}
	}
}
