using System.Collections.Generic;

namespace Morph.DataDrivers.OAuth2.Dto
{
	/// <summary>
	/// The grant type is fixed by each subclass's constructor; ToDictionary gives the form fields
	/// sent to the token endpoint.
	/// </summary>
	public abstract class OAuth2BaseRequestDto
	{
		private readonly string _grantType;

		protected OAuth2BaseRequestDto(string grantType)
		{
			this._grantType = grantType;
		}

		/// <summary>
		/// Gets or sets the client identifier.
		/// </summary>
		public string ClientId { get; set; }

		/// <summary>
		/// Gets or sets the client secret.
		/// </summary>
		public string ClientSecret { get; set; }

		/// <summary>
		/// Gets the grant type.
		/// </summary>
		public string GrantType => this._grantType;

		public abstract Dictionary<string, string> ToDictionary();
	}
}
