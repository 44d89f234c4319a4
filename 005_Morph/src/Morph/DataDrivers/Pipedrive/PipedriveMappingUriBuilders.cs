using Morph.DataDrivers.Common.Uri;

namespace Morph.DataDrivers.Pipedrive
{
    /// <summary>
    /// The address of the user the credentials belong to (GET /users/me), on the API host that names no company.
    /// </summary>
    internal class HttpMappingBuilder
    {
        public string UserMeUrl => string.Format(PipedriveDriver.ApiBaseUri, "api") + "users/me";
    }

    internal class UserMappingUriBuilder : HttpMappingBuilder
    {
    }

    /// <summary>
    /// The saved filters of one entity type (GET /filters?type=...), with the page start, limit and API token
    /// as the driver gives them.
    /// </summary>
    internal abstract class FilterMappingUriBuilder : MappingUriBuilder
    {
        protected FilterMappingUriBuilder(string companyDomain, string type)
            : base(string.Format(PipedriveDriver.ApiBaseUri, companyDomain) + "filters?type=" + type, null,
                (QueryArg.ApiToken, "api_token"), (QueryArg.Start, "start"), (QueryArg.Limit, "limit"))
        {
        }
    }

    internal class PersonMappingUriBuilder : FilterMappingUriBuilder
    {
        public PersonMappingUriBuilder(string companyDomain) : base(companyDomain, "people") { }
    }

    internal class OrganizationMappingUriBuilder : FilterMappingUriBuilder
    {
        public OrganizationMappingUriBuilder(string companyDomain) : base(companyDomain, "org") { }
    }

    internal class DealMappingUriBuilder : FilterMappingUriBuilder
    {
        public DealMappingUriBuilder(string companyDomain) : base(companyDomain, "deals") { }
    }

    internal class LeadMappingUriBuilder : FilterMappingUriBuilder
    {
        public LeadMappingUriBuilder(string companyDomain) : base(companyDomain, "leads") { }
    }
}
