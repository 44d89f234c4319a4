/*
 * Certificate source cases for SSL settings: no certificate, a certificate file with its password,
 * or a thumbprint. Each case implements Clear and a description for logs. SslSettings switches on
 * these concrete types when writing and reading XML.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Morph.CSContracts.Util;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Model
{
	[Serializable]
	public abstract class SslCertificateStorage
	{
		public abstract void Clear();

		public abstract HumanReadableDescription ToHumanReadable();
	}

	[Serializable]
	public class NoneCertificate : SslCertificateStorage
	{
		public override void Clear()
		{
		}

		public override HumanReadableDescription ToHumanReadable()
		{
			return new HumanReadableDescription().Add("Type: 'None'");
		}
	}

	[Serializable]
	public class FileCertificate : SslCertificateStorage
	{
		public string FilePath { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;

		public FileCertificate()
		{
 		}

		public FileCertificate(string filePath, string password) : this()
		{
			this.FilePath = filePath;
			this.Password = password;
		}

		/// <summary>
		/// Resets both fields to empty strings rather than null.
		/// </summary>
		public override void Clear()
		{
			FilePath = string.Empty;
			Password = string.Empty;
		}

		/// <summary>
		/// Only the type and path are listed; the password is left out.
		/// </summary>
		public override HumanReadableDescription ToHumanReadable()
		{
			return new HumanReadableDescription()
				.Add("Type: 'File'")
				.Add("FilePath: '" + FilePath + "' ");
		}
	}

	[Serializable]
	public class ThumbprintCertificate : SslCertificateStorage
	{
		public string Thumbprint { get; set; } = string.Empty;

		public ThumbprintCertificate()
		{
 		}

		public override void Clear()
		{
		}

		public override HumanReadableDescription ToHumanReadable()
		{
			return new HumanReadableDescription().Add("Type:Thumbprint ").Add("Value:'" + Thumbprint + "'");
		}
	}
}
