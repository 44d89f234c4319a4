using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Pairs one page of items in Data with a PaginationToken string; the class itself never checks
    /// or fills in either value.
    /// </summary>
    public class PaginationResult<T>
    {
        public List<T> Data { get; set; }

        public string PaginationToken { get; set;}
    }

    /// <summary>
    /// Each subclass returns a fixed kind from EndpointEndpointAuth, so Type always reports the
    /// concrete class's kind rather than stored data.
    /// </summary>
    public abstract class EndpointAuth
    {
        protected abstract EndpointAuthType EndpointEndpointAuth();

        public EndpointAuthType Type
        {
            get { return EndpointEndpointAuth(); }
            // Assigned values are discarded; reading Type afterwards still returns the subclass's
            // constant.
            set { }
        }

        /// <summary>
        /// Both arguments default to null, so ByHeader() with no arguments builds an object whose
        /// Required properties are unset and would fail DataAnnotations validation until they are
        /// filled in.
        /// </summary>
        public static EndpointAuthByHeader ByHeader(string name = null, string value = null) {
            return new EndpointAuthByHeader(){
                HeaderName = name,
                HeaderValue = value
            };
        }
        
        /// <summary>
        /// Same pattern as ByHeader, for a name and value pair carried as a parameter instead of a
        /// header.
        /// </summary>
        public static EndpointAuthByParameter ByParameter(string name = null, string value = null) {
            return new EndpointAuthByParameter(){
                ParameterName = name,
                ParameterValue = value
            };
        }
        /// <summary>
        /// The None variant carries no extra fields; only its Type differs.
        /// </summary>
        public static EndpointAuthNone None()
        {
            return new EndpointAuthNone();
        }
    }

    public class EndpointAuthNone : EndpointAuth
    {
        protected override EndpointAuthType EndpointEndpointAuth()
        {
            return EndpointAuthType.None;
        }
    }
    public class EndpointAuthByHeader : EndpointAuth
    {

        /// <summary>
        /// With default Required settings, a null, empty or whitespace-only HeaderName fails
        /// validation.
        /// </summary>
        [Required]
        public string HeaderName { get; set; }
        [Required]
        public string HeaderValue { get; set; }


        protected override EndpointAuthType EndpointEndpointAuth()
        {
            return EndpointAuthType.ByHeader;
        }
    }
    public class EndpointAuthByParameter : EndpointAuth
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
    public class UsageMetrics
    {
        public MetricDto PopCallsPerLast24h{ get; set; }

        public MetricDto PeekCallsPerLast24h { get; set; }

        /// <summary>
        /// Reads and writes forward to ProcessedPerLast30d, so both names share one stored value.
        /// </summary>
        [Obsolete("Can be removed once we obsolete client (<client-2-31)", true)]
        public MetricDto ProcesssedPerLast30d {
            get { return ProcessedPerLast30d; }
            set { ProcessedPerLast30d = value;  }
        }
        
        public MetricDto ProcessedPerLast30d { get; set; }

        /// <summary>
        /// Nullable here, unlike the int MessagesNotProcessed on WebHookDetailsResponse, so this
        /// count can be absent.
        /// </summary>
        public Nullable<int> MessagesNotProcessed { get; set; } 
    }

    /// <summary>
    /// Adds state, timestamps and usage to the base webhook fields; LastPop and LastPush are
    /// nullable, while the other dates are not.
    /// </summary>
    public class WebHookDetailsResponse : WebHookDto
    {
        public string Region { get; set; }

        public String Endpoint { get; set; }

        public WebHookState State { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? LastPop { get; set; }

        public DateTime? LastPush { get; set; }

        public DateTime LastUpdated { get; set; }

        public UsageMetrics Usage { get; set; }
        
        public int MessagesNotProcessed{ get; set; }
        
        public int MessagesInProcessing{ get; set; }

        public DateTime SecretUpdated { get; set; }
    }

    public class WebHookDto
    {
        public String Id { get; set; }

        public string Name { get; set; }

        public WebHookType WebHookType { get; set; }

        public string Secret { get; set; }
        
        public EndpointAuth EndpointAuth { get; set; }

        public string Tags { get; set; }
    }

    /// <summary>
    /// Closes PaginationResult over WebHookDetailsResponse, so Data holds one page of detailed
    /// webhook entries.
    /// </summary>
    public class WebHooksResponse : PaginationResult<WebHookDetailsResponse>
    {
    }
}
