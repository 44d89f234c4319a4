using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

internal static class ApiSessionExtensions {
    // Creates HeadersCollection for a request containing a OTP token, based on a used SDK ApiSession instance.
    // If the session is not anonymous, authentication data are added.
    public static HeadersCollection BuildHeaders(this ApiSession? session, Morph.DataDrivers.ExtendedMorphSdk.Model.ProtectionOtpToken otp) {
        if(otp == null) {
            throw new ArgumentNullException(StringResolver.Lookup(-1523353979));
        }
        
        HeadersCollection headers = otp.ToHeadersCollection();
        // The auth token is assumed present whenever the session is not anonymous.
        if(session != null && !session.IsAnonymous) {
            headers.Add(StringResolver.Lookup(-1523343299), session.AuthToken!);
        }
        return headers;
    }
}
