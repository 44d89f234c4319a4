/*
 * Wraps one email domain name for web space restriction lists; the parameterless constructor
 * leaves the name null.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class DomainRestrictionDto
    {
        public DomainRestrictionDto()
        {
            
        }

        public DomainRestrictionDto(string domainName)
        {
            DomainName = domainName;
        }

        public string DomainName { get; set; }
    }
}
