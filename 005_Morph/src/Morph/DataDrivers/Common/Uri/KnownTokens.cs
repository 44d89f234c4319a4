namespace Morph.DataDrivers.Common.Uri
{
    /// <summary>
    /// Placeholders substituted into request address templates before sending.
    /// </summary>
    public static class KnownTokens
    {
        /// <summary>
        /// Stands for the company part of the address, which the service does not supply itself.
        /// </summary>
        public const string CompanyDomain = "$COMPDOMAIN$"; /*for Dynamics NAV/BC support, NAV/BC just cannot give you a proper url which contains company domain name*/
        public const string FilterId = "$FILTER_ID$";/*for Dynamics NAV/BC support, NAV/BC just cannot give you a proper url which contains Filter id*/
        public const string Status = "$STATUS$"; /*for JIRA; applies to select*/
        /// <summary>
        /// Lets a key normally sent in a header be placed in the address.
        /// </summary>
        public const string ApiToken = "$API_KEY$"; /*for api token which is generally buried in the header*/
        public const string BaseName = "$BASE$"; /*for airtable, to replace base name in url*/
        public const string TableName = "$TABLE$"; /*for airtable, to replace table name in url*/
        /// <summary>
        /// Row offset where the page starts; used with the limit below for paging.
        /// </summary>
        public const string Start = "$START$"; /*start index of the tabale(sheet), for airtable & app-sheets*/
        /*sheets needs to know how many rows it has at a time, this limit keyword replaces end index*/
        public const string Limit = "$LIMIT$";
        public const string CustomEndpoint = "$ENDPOINT$"; /*for any endpoint, evergy api needs a endpoint (along with the base url)*/
        public const string Fields = "$FIELDS$";
    }

}
