/*
 * Endpoint authentication settings as a small class family. Each subclass reports its kind through
 * Type, and static factories on the base build the header, parameter or none variant. Both fields
 * of the header and parameter variants are marked Required for data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.WebHook.ApiModels
{
    public abstract class EndpointAuthDto
    {
        /// <summary>
        /// Each subclass returns its fixed kind here, and Type exposes it.
        /// </summary>
        protected abstract EndpointAuthType EndpointEndpointAuth();

        /// <summary>
        /// Read-only in effect: the empty setter lets deserializers assign Type without error,
        /// while reads always come from the subclass override.
        /// </summary>
        public EndpointAuthType Type
        {
            get => EndpointEndpointAuth();
            set {}
        }

        /// <summary>
        /// Both arguments default to null, so ByHeader() builds an instance that fails its Required
        /// checks until it is filled in.
        /// </summary>
        public static EndpointAuthByHeaderDto ByHeader(
            string name = null,
            string value = null)
        {
            return new EndpointAuthByHeaderDto()
            {
                HeaderName = name,
                HeaderValue = value
            };
        }
        
        public static EndpointAuthByParameterDto ByParameter(
            string name = null, 
            string value = null)
        {
            return new EndpointAuthByParameterDto()
            {
                ParameterName = name,
                ParameterValue = value
            };
        }

        public static EndpointAuthNoneDto None()
        {
            return new EndpointAuthNoneDto();
        }
    }

    public class EndpointAuthNoneDto : EndpointAuthDto
    {
        protected override EndpointAuthType EndpointEndpointAuth()
        {
            return EndpointAuthType.None;
        }
    }

    public class EndpointAuthByHeaderDto: EndpointAuthDto
    {
        [Required]
        public string HeaderName { get; set; }
        
        [Required]
        public string HeaderValue { get; set; }

        protected override EndpointAuthType EndpointEndpointAuth()
        {
            return EndpointAuthType.ByHeader;
        }
    }
    
    public class EndpointAuthByParameterDto: EndpointAuthDto
    {
        [Required]
        public string ParameterName { get; set; }
        
        [Required]
        public string ParameterValue { get; set; }
        
        protected override EndpointAuthType EndpointEndpointAuth()
        {
            return EndpointAuthType.ByParameter;
        }
    }
}
