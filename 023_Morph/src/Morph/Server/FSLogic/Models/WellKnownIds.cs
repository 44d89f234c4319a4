namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The fixed user accounts every server has (the ids the identity factories look up).
    /// </summary>
    public static class WellKnownUserId
    {
        /// <summary>The identity of requests that are not signed in.</summary>
        public static readonly UserId Anonymous = UserId.FromString("usr_cc778c90c65b4d5bbc83b84901751199");

        /// <summary>The identity system modules run as.</summary>
        public static readonly UserId System = UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f");

        /// <summary>The one service account shared by every password-protected space.</summary>
        public static readonly UserId SpacePwdLegacy = UserId.FromString("usr_0a235b4682624eda99197a9ae7905de7");
    }

    /// <summary>
    /// The identity providers that are built in (not configured by the administrator).
    /// </summary>
    public static class WellKnownIdPId
    {
        public static readonly IdPId IntIdPId = IdPId.FromString("idp_internal");

        public static readonly IdPId ADSeamless = IdPId.FromString("idp_adseamless");

        public static readonly IdPId RescueLogin = IdPId.FromString("idp_rescuelogin");

        public static readonly IdPId UnknownIdPId = IdPId.FromString("idp_unknown");
    }
}
