namespace Morph.Server.Dto.V1.WebAutomation.WebTasks
{

	/// <summary>
	/// Source type for Web Task parameter binding
	/// </summary>
	public enum WebTaskParameterBindingSourceTypeDto
	{
		/// <summary>
		/// The parameter receives no value when the Web Task is published.
		/// </summary>
		NotProvided = 0,

		/// <summary>
		/// The parameter receives the IPv4 address of a Web user.
		/// </summary>
		WebUserIp = 1,

        /// <summary>
        /// The parameter receives the IPv6 address of a Web user.
        /// </summary>
        WebUserIpV6 = 2,

		/// <summary>
		/// The parameter receives value of the User Agent header from Web user's HTTP request.
		/// </summary>
		WebUserAgent = 3,

		/// <summary>
		/// The parameter receives Web user's email (applies to Web Spaces to external users only).
		/// </summary>
		WebUserEmail = 4,

        /// <summary>
        /// The parameter is assigned by user.
        /// </summary>
        AssignedByUser = 5,
        
        /// <summary>
        /// The parameter is bound to a constant value.
        /// </summary>
        ConstantValue = 6
	}

}
