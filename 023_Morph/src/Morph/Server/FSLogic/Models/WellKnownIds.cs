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

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The display names of the built-in identity providers, which configured providers may not take.
    /// </summary>
    public static class WellKnownIdPName
    {
        /// <summary>The name the internal provider (WellKnownIdPId.IntIdPId) shows.</summary>
        public const string IntIdP = "TordaNix Server";

        /// <summary>The name the rescue-login provider (WellKnownIdPId.RescueLogin) shows.</summary>
        public const string RescueLogin = "Local Windows Administrator (via Monitor)";

        /// <summary>No new provider may take the name of a built-in one.</summary>
        public static IEnumerable<string> GetNonAddableNames()
        {
            return new[] { IntIdP, RescueLogin };
        }

        /// <summary>
        /// The internal provider keeps its own name when its settings are updated (IdPApiController),
        /// so only the other built-in names are barred here.
        /// </summary>
        public static IEnumerable<string> GetNonUpdatableNames()
        {
            return new[] { RescueLogin };
        }
    }
}
