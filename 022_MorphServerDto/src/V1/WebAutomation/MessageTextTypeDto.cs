namespace Morph.Server.Dto.V1.WebAutomation
{

	/// <summary>
	/// The message text (body) format.
	/// </summary>
	public enum MessageTextTypeDto
	{
		/// <summary>
		/// Message body is not present.
		/// </summary>
		None = 0,

		/// <summary>
		/// Message body as plain text.
		/// </summary>
		PlainText = 1,
		
		/// <summary>
		/// Message body as HTML.
		/// </summary>
		Html = 2,
	}

}
