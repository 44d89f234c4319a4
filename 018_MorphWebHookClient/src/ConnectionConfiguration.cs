using System;
using System.Reflection;

namespace Morph.WebHook.Client
{
	/// <summary>
	/// Where the web hook API stands and how the client names itself. Each With... call returns a
	/// new configuration, so a cached instance is never changed by a later build.
	/// </summary>
	public class ConnectionConfiguration
	{
		public Uri BaseUrl { get; private set; }

		/// <summary>
		/// Sent as the User-Agent header; null sends none.
		/// </summary>
		public string UserAgent { get; private set; }

		public ConnectionConfiguration WithBaseUrl(string baseUrl)
		{
			if (string.IsNullOrWhiteSpace(baseUrl))
				throw new ArgumentException("Base url is empty", nameof(baseUrl));
			var copy = (ConnectionConfiguration)MemberwiseClone();
			copy.BaseUrl = new Uri(baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/", UriKind.Absolute);
			return copy;
		}

		/// <summary>
		/// The agent is the product name followed by the version of the given assembly, e.g.
		/// "EMServer/4.2.0.0".
		/// </summary>
		public ConnectionConfiguration WithServerUserAgent(Assembly assembly, string productName)
		{
			var copy = (ConnectionConfiguration)MemberwiseClone();
			var version = assembly?.GetName().Version;
			copy.UserAgent = version == null ? productName : $"{productName}/{version}";
			return copy;
		}
	}
}
