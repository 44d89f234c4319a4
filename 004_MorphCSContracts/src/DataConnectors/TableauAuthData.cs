/*
 * Holds the token, site and user identifiers from a Tableau sign-in response, together with the
 * UTC time the object was created, and judges expiry from that time. FromResponse pulls the four
 * values out of the response XML and passes them through the constructor's checks. Clone rebuilds
 * the object through the constructor and then restores the original issue time.
 */
using System;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors
{
	public class TableauAuthData
    {
		/// <summary>
		/// Shared by all instances and publicly writable; IsExpired reads the current value on
		/// every call. With 3.9 hours, a token issued at 10:00 UTC counts as expired from 13:54 UTC
		/// onward.
		/// </summary>
		public static TimeSpan AuthTokeExpirationTime = TimeSpan.FromHours(3.9);

		public TableauAuthData(string authToken, string siteId, string siteContentUrl, string userId)
		{
			StringUtil.EnsureNonEmptyStringArgument(authToken, nameof(authToken));
            StringUtil.EnsureNonEmptyStringArgument(siteId, nameof(siteId));
			// Unlike the other three arguments, the content URL is only rejected when null, so an
			// empty string is accepted.
			if (siteContentUrl == null)
			{
				throw new ArgumentNullException(nameof(siteContentUrl));
			}
            StringUtil.EnsureNonEmptyStringArgument(userId, nameof(userId));
            this.AuthToken = authToken;
			this.SiteId = siteId;
			this.SiteContentUrl = siteContentUrl;
			this.UserId = userId;
			// The issue time is the construction time, not a value taken from the response.
			this.IssuedDate = DateTime.UtcNow;
        }

		public string AuthToken { get; private set; }

		public string SiteId { get; private set; }

		public string SiteContentUrl { get; private set; }

		public string UserId { get; private set; }

		public DateTime IssuedDate { get; private set; }

		/// <summary>
		/// Uses &gt;=, so a token exactly at the limit already counts as expired.
		/// </summary>
		public bool IsExpired => (DateTime.UtcNow - IssuedDate) >= AuthTokeExpirationTime;

		public static TableauAuthData FromResponse(XDocument doc)
		{
			// Elements are looked up in the root's default namespace. Descendants searches the
			// whole tree, and First takes the first match and throws InvalidOperationException
			// when none exists.
			var ns = doc.Root.GetDefaultNamespace();
			var token = doc.Descendants(ns + "credentials").Attributes("token").First().Value;
			var siteId = doc.Descendants(ns + "site").Attributes("id").First().Value;
			var siteContentUrl = doc.Descendants(ns + "site").Attributes("contentUrl").First().Value;
			var userId = doc.Descendants(ns + "user").Attributes("id").First().Value;
			return new TableauAuthData(token, siteId, siteContentUrl, userId);
		}

		public TableauAuthData Clone()
		{
			var result = new TableauAuthData(AuthToken, SiteId, SiteContentUrl, UserId);
			// The constructor stamps the current time, so the original issue time is copied back
			// to keep expiry unchanged in the clone.
			result.IssuedDate = this.IssuedDate;
			return result;
		}
	}
}
