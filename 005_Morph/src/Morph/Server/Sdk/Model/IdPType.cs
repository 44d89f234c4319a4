namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// A sign-in kind a space offers, in the order the server numbers them (its IdPTypeDto).
    /// </summary>
    public enum IdPType
    {
        Unknown,
        Anonymous,
        UserNamePassword,
        ActiveDirectory,
        ADSeamless,
        Entra,
        OpenId,
        LegacySpacePwd,
        RescueLogin,
        IntIdPPwd,
        /// <summary>The desktop server link reads the space's own password sign-in under this name.</summary>
        OAuth2 = UserNamePassword
    }
}
