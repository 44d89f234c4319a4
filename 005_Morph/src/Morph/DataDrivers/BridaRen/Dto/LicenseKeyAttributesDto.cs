/*
 * Holds a license key's type string plus nullable IsDemo and ExpirationDate. Null therefore stays
 * distinct from false or DateTime.MinValue.
 */
using System;

namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class LicenseKeyAttributesDto
	{
		private string type;
		private bool? isDemo;
		private DateTime? expirationDate;

		public LicenseKeyAttributesDto()
		{

		}

		public string Type { get => type; set => type = value; }

		public bool? IsDemo { get => isDemo; set => isDemo = value; }

		public DateTime? ExpirationDate { get => expirationDate; set => expirationDate = value; }
	}
}
