/*
 * Records one endpoint parameter assignment: a parameter name, an assigned value, a binding source
 * and a source property name. BindingSourceDescription turns the source, and for query parameters
 * and headers also the property name, into readable text.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.ApiServer
{
    public class EndpointAssignedParameter
    {
        string parameterNameValue = string.Empty;
        string assignedValueValue = string.Empty;
        EndpointAssignedParameterBindingSource bindingSourceValue;
        string sourcePropertyNameValue = string.Empty;

        public EndpointAssignedParameter() { }

        public string ParameterName
        {
            get { return parameterNameValue; }
            set { parameterNameValue = value; }
        }

        public string AssignedValue
        {
            get { return assignedValueValue; }
            set { assignedValueValue = value; }
        }
        public EndpointAssignedParameterBindingSource BindingSource
        {
            get { return bindingSourceValue; }
            set { bindingSourceValue = value; }
        }

        /// <summary>
        /// Used by the description only for the query parameter and request header sources.
        /// </summary>
        public string SourcePropertyName
        {
            get { return sourcePropertyNameValue; }
            set { sourcePropertyNameValue = value; }
        }


        /// <summary>
        /// Only the url query parameter and request header sources name a specific property, passed
        /// through StringUtil.InDoubleQuotes; the other sources give fixed text. Unknown, and any
        /// value without its own case, falls to "unknown".
        /// </summary>
        public string BindingSourceDescription
        {
            get
            {
                switch (BindingSource)
                {
                    case EndpointAssignedParameterBindingSource.UrlQueryParameter:
                        return "url query parameter " + StringUtil.InDoubleQuotes(SourcePropertyName);
                    case EndpointAssignedParameterBindingSource.RequestHeader:
                        return "request header " + StringUtil.InDoubleQuotes(SourcePropertyName);
                    case EndpointAssignedParameterBindingSource.RequestBody:
                        return "request body";
                    case EndpointAssignedParameterBindingSource.RequestIp:
                        return "request Ip address";
                    case EndpointAssignedParameterBindingSource.RequestUrl:
                        return "url";
                    case EndpointAssignedParameterBindingSource.RequestHttpMethod:
                        return "http method";
                    case EndpointAssignedParameterBindingSource.UrlPathSegmentParameter:
                        return "url path segment";
                    case EndpointAssignedParameterBindingSource.CustomValue:
                        return "custom value";
                    case EndpointAssignedParameterBindingSource.RequestIdentity:
                        return "identity (active directory)";
                    case EndpointAssignedParameterBindingSource.Unknown:
                    default:
                        return "unknown";
                }
            }
        }
    }
}
