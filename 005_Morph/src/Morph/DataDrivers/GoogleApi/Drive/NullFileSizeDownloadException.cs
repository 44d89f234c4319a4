/*
 * Builds the message for an exception about a Drive file whose size is null, wording it as a file
 * that cannot be downloaded in binary form. The constructor hands the path and file metadata to a
 * static helper, which checks them and picks the wording by MIME type.
 */
using System;
using System.Collections.Generic;
using Gfile = Google.Apis.Drive.v3.Data.File;

namespace Morph.DataDrivers.GoogleApi.Drive
{
	public class NullFileSizeDownloadException : Exception
	{
		/// <summary>
		/// The message is built before the base constructor runs, so an argument error from the
		/// helper is thrown here instead of this exception.
		/// </summary>
		public NullFileSizeDownloadException(string filePath, Gfile file)
			: base (GetDefaultMessage(filePath, file))
		{

		}

		/// <summary>
		/// A listed MIME type gets its description and an export hint. For example,
		/// "application/vnd.google-apps.document" with path "a/b" gives "Google default word file
		/// a/b cannot be downloaded…".
		/// </summary>
		private static string GetDefaultMessage(string path, Gfile file)
		{
			// Check input
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			if (file == null)
				throw new ArgumentNullException(nameof(file));
			// Any set size, even zero, is rejected.
			if (file.Size != null)
				throw new ArgumentException($"{nameof(file)} must have its size set to null", nameof(file));

			// Somewhat hardcoded known cases
			// https://developers.google.com/drive/api/guides/ref-export-formats
			Dictionary<string,string> hardcodedCases = new Dictionary<string,string>()
			{
				["application/vnd.google-apps.document"] = "Google default word file",
				["application/vnd.google-apps.presentation"] = "Google default slides file",
				["application/vnd.google-apps.spreadsheet"] = "Google default Excel file",
				["application/vnd.google-apps.drive-sdk"] = "Google default 3rd party file",
				["application/vnd.google-apps.drawing"] = "Google default JPEG, PNG or SVG file",
				["application/vnd.google-apps.form"] = "Google default Microsoft Html file",
				["application/vnd.google-apps.script"] = "Google default Apps Script file",
				["application/vnd.google-apps.site"] = "Google default Sites file"
			};

			// Deconstruct the google type that is problematic into wording that  explains the error 
			// to the user
			if (hardcodedCases.ContainsKey(file.MimeType))
				return $"{hardcodedCases[file.MimeType]} {path} cannot be downloaded in binary format. " +
					$"You may need to use the API endpoint to download the file into a pdf, html or some other format based on your needs.";
			
			// General case
			return
				$"Google file {path} cannot be downloaded in binary format. " +
				$"You may need to use the API endpoint and specify an export format.";
		}
	}
}
