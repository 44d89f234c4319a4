/*
 * Pairs a type string with a value string and turns them into two request headers, named by the
 * constants below.
 */
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public class ProtectionOtpToken
{
    public const string ProtectionOtpTokenHeaderType = "X-Protection-Otp-Type";
    public const string ProtectionOtpTokenHeaderValue = "X-Protection-Otp-Value";

    private readonly string _passwordHash;
    private readonly string _type;

    public ProtectionOtpToken(string type, string value)
    {
        _passwordHash = value;
        _type = type;
    }

    public string Value => _passwordHash;

    public string Type => _type;

    /// <summary>
    /// Builds a new collection on each call, adding the type header before the value header;
    /// because it is virtual, subclasses can replace the header set.
    /// </summary>
    public virtual HeadersCollection ToHeadersCollection()
    {
        var headers = new HeadersCollection();
        headers.Add(ProtectionOtpTokenHeaderType, Type!);
        headers.Add(ProtectionOtpTokenHeaderValue, Value!);

        return headers;
    }
}
