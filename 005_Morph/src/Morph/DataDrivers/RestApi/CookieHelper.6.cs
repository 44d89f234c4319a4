using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Helper class to enumerate cookies stored in a <see cref="CookieContainer"/>.
	/// </summary>
	public static partial class CookieHelper
	{
		/// <summary>
		/// Enumerates cookies from the specified container.
		/// </summary>
		/// <param name="container">Container to enumerate cookies from.</param>
		/// <returns>Enumberator for the cookies.</returns>
		public static IEnumerable<Cookie> GetAllCookies(CookieContainer container)
		{
			// Reads the private fields of CookieContainer by reflection, because it has no public
			// way to list all cookies; these field names depend on the .NET Framework
			// implementation.
			var domainTable = (Hashtable)container.GetType().GetField("m_domainTable",
				BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
			foreach (DictionaryEntry item in domainTable)
			{
				// Each domain entry holds a sorted list keyed by path, whose values are cookie
				// collections.
				var sortedList = (SortedList)item.Value.GetType().GetField("m_list",
					BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item.Value);
				foreach (DictionaryEntry dictionaryEntry in sortedList)
				{
					var list = (CookieCollection)dictionaryEntry.Value;
					foreach (Cookie cookie in list)
						yield return cookie;
				}
			}
		}
	}
}
