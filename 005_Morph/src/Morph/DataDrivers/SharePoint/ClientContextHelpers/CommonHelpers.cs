using System;
using Morph.CSContracts.Util;
using Microsoft.SharePoint.Client;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	public class CommonHelpers
	{
		public static bool IsSharePointOnlineUrl(string siteUrl)
		{
			// Throws UriFormatException for relative or malformed URLs; callers pass absolute site
			// URLs.
			Uri uri = new Uri(siteUrl);
			// The match is case sensitive and only on the host, for example
			// "contoso.sharepoint.com" matches while "sharepoint.com" alone does not.
			return uri.Host.EndsWith(".sharepoint.com");
		}

		/// <summary>
		/// Gets the site url without its query and fragment.
		/// </summary>
		/// <param name="siteUrl"></param>
		/// <returns></returns>
		static internal string GetWebUrl(string siteUrl)
		{
			var uri = new Uri(siteUrl);
			return uri.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped).ToString();
		}

		public static string CreateSubsiteUrl(string siteUrl, string subsitePath)
		{
			siteUrl = GetWebUrl(siteUrl);
			siteUrl = siteUrl.AppendIfNotEndsWith("/");
			subsitePath = subsitePath.RemoveIfStartsWith("/");
			return siteUrl + subsitePath;
		}

		public static bool IsServerFileNotFoundException(ServerException ex)
		{
			// The server error type is matched as an exact, case-sensitive string.
			return ex.ServerErrorTypeName == "System.IO.FileNotFoundException";
		}

		public static bool IsServerDirectoryNotFoundException(ServerException ex)
		{
			return ex.ServerErrorTypeName == "System.IO.DirectoryNotFoundException";
		}

		/// <summary>
		/// This exception is sometimes thrown, instead of one above, when a path to a file or folder it too long.
		/// Relative path for the file is apparently used to construct an absolute local path and there is probably
		/// no backwards compatibility to utilize long paths. Even if long path are enabled in the OS and Morph, 
		/// Microsoft says in the doc below that long paths still can not be used when they are relative.
		/// https://docs.microsoft.com/en-GB/windows/win32/fileio/maximum-file-path-limitation?tabs=cmd#enable-long-paths-in-windows-10-version-1607-and-later
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static bool IsServerUnknownErrorException(ServerException ex)
		{
			return ex.ServerErrorTypeName == "System.UnknownError";
		}
	}
}
