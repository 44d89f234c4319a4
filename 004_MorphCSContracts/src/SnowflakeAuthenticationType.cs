/*
 * Lists four ways to authenticate to Snowflake, each tagged with a readable Description label.
 */
using System.Security.Cryptography.X509Certificates;
using Morph.DataServices;
using System.Data.Common;
using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// Members have no explicit values, so PasswordBased is 0 and each next member is one higher.
    /// </summary>
    public enum SnowflakeAuthenticationType
    {
        [Description("Password-based")]
        PasswordBased,
        [Description("Password-based with MFA")]
        PasswordBasedMfa,
        [Description("Private key")]
        PrivateKey,
        [Description("Programmatic access token")]
        ProgrammaticAccessToken
    }
}
