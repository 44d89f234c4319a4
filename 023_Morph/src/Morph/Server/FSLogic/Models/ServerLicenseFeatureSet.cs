using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The server features the evaluated licence allows (an F# record), as the licence manager builds it from the
    /// licence's settings; the features service answers from it whether a feature is licensed.
    /// </summary>
    [Serializable]
    public sealed class ServerLicenseFeatureSet
    {
        internal bool externalIdentityProvidersAllowed;

        internal bool multiAccountAllowed;

        internal bool externalServerJournalAllowed;

        internal bool anyApiServerHttpMethod;

        internal bool dataCatalogAllowed;

        internal SpacesLicensingMode spacesLicensingMode;

        internal int licensedApiServersCount;

        internal int licensedCatalogSpacesCount;

        /// <summary>Advanced triggers allowed (the name the space permission rules read it under).</summary>
        internal bool hac;

        internal bool sftpServerAllowed;

        public ServerLicenseFeatureSet(
            bool externalIdentityProvidersAllowed,
            bool multiAccountAllowed,
            bool externalServerJournalAllowed,
            bool anyApiServerHttpMethod,
            bool dataCatalogAllowed,
            SpacesLicensingMode spacesLicensingMode,
            int licensedApiServersCount,
            int licensedCatalogSpacesCount,
            bool advancedTriggersAllowed,
            bool sftpServerAllowed)
        {
            this.externalIdentityProvidersAllowed = externalIdentityProvidersAllowed;
            this.multiAccountAllowed = multiAccountAllowed;
            this.externalServerJournalAllowed = externalServerJournalAllowed;
            this.anyApiServerHttpMethod = anyApiServerHttpMethod;
            this.dataCatalogAllowed = dataCatalogAllowed;
            this.spacesLicensingMode = spacesLicensingMode;
            this.licensedApiServersCount = licensedApiServersCount;
            this.licensedCatalogSpacesCount = licensedCatalogSpacesCount;
            this.hac = advancedTriggersAllowed;
            this.sftpServerAllowed = sftpServerAllowed;
        }

        public bool AreExternalIdentityProvidersAllowed => this.externalIdentityProvidersAllowed;

        public bool IsMultiAccountAllowed => this.multiAccountAllowed;

        public bool IsExternalServerJournalAllowed => this.externalServerJournalAllowed;

        public bool IsAnyApiServerHttpMethod => this.anyApiServerHttpMethod;

        public SpacesLicensingMode SpacesLicensingMode => this.spacesLicensingMode;

        public int LicensedAPIServersCount => this.licensedApiServersCount;

        public int LicensedCatalogSpacesCount => this.licensedCatalogSpacesCount;

        public bool AreAdvancedTriggersAllowed => this.hac;

        public bool IsSftpServerAllowed => this.sftpServerAllowed;
    }
}
