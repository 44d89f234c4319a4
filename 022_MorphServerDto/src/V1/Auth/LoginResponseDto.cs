namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// User login response DTO
    /// </summary>
    public class LoginResponseDto
    {
        /// <summary>
        /// JWT token contains the username and SessionKey
        /// The token responsible for authorizing all operations,
        /// and it must be send with all other requests containing the `Authorization` Http Header
        /// <code>

        /// In `C#` it could be done like this
        /// // Add token to all following requests
        ///web2.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + jsonToken);
        /// </code>
        /// </summary>
        public string Token { get; set; }
    }
}
