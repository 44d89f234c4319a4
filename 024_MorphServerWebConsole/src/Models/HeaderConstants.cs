/*
 * Names of custom HTTP headers for one-time-password protection and client-side user identity.
 */
namespace Morph.Server.WebConsole.Models;

public class HeaderConstants
{
    public const string XProtectionOtpType                  = "X-Protection-Otp-Type";
    public const string XProtectionOtpValue                 = "X-Protection-Otp-Value";

    public const string ClientsideUserIdentityHeaderName    = "X-ClientIdentity";
    
}
