using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// A sign-in of an SFTP client to the server's SFTP server: the user name and password the client gave.
    /// </summary>
    [Serializable]
    public sealed class SftpServerSignInRequest : SignInRequestBase
    {
        public SftpServerSignInRequest(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }
}
