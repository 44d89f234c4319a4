/*
 * Turns a CertificateInfo into bindable properties for one row of a certificate list. The expiry
 * is converted to local time and also shown as a short date string. IsSelected holds the row's
 * selection state.
 */
using Morph.Server.BusinessLogic.Helper;
using System;

namespace Morph.Server.Monitor.SslSettings
{
	internal class SslCertificateListItem
	{
		public bool IsSelected { get; set; }
		public string Issuer { get; set; } = string.Empty;
		public DateTime ExpiryDate { get; set; }
		public string FriendlyName { get; set; } = string.Empty;
		public string Thumbprint { get; set; } = string.Empty;

		public string Host { get; set; } = string.Empty;
		public string IssuedTo { get; set; } = string.Empty;

		public SslCertificateListItem(CertificateInfo cert)
		{
			Issuer = cert.Issuer;
			ExpiryDate = cert.NotAfter.ToLocalTime();
			FriendlyName = cert.FriendlyName;
			Thumbprint = cert.Thumbprint;
			Host = cert.Host;
			IssuedTo = cert.IssuedTo;
		}

		/// <summary>
		/// Formatted with the current culture's short date pattern.
		/// </summary>
		public string ExpiryDateString => ExpiryDate.ToShortDateString();
	}
}
