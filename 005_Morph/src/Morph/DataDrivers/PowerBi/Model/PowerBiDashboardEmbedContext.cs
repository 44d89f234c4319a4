/*
 * Mutable holder for the values needed to embed a dashboard: the dashboard id and token id, the
 * embed URL, the embed token, and the token's expiry as a DateTimeOffset. Nothing is validated, so
 * the strings may stay null and the Guids empty.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using System;

	public sealed class PowerBiDashboardEmbedContext
	{
		private Guid dashboardId;

		private string embedUrl;

		private string embedToken;

		private DateTimeOffset expiresAtUtc;

		private Guid tokenId;

		public Guid DashboardId
		{
			get
			{
				return this.dashboardId;
			}
			set
			{
				this.dashboardId = value;
			}
		}

		public DateTimeOffset ExpiresAtUtc
		{
			get
			{
				return this.expiresAtUtc;
			}
			set
			{
				this.expiresAtUtc = value;
			}
		}

		public string EmbedToken
		{
			get
			{
				return this.embedToken;
			}
			set
			{
				this.embedToken = value;
			}
		}

		public string EmbedUrl
		{
			get
			{
				return this.embedUrl;
			}
			set
			{
				this.embedUrl = value;
			}
		}

		public Guid TokenId
		{
			get
			{
				return this.tokenId;
			}
			set
			{
				this.tokenId = value;
			}
		}
	}
}
