/*
 * Describes how one module parameter gets its value: ModuleParameterBindingDto pairs a parameter
 * name with a ModuleParameterBindingSourceDto, which names a source kind and a companion value.
 * Source kinds are plain strings; SourceTypeCodes offers nine constants whose text equals their
 * names, but nothing here checks a value against them.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class ModuleParameterBindingDto
    {
        [DataMember(Name = "parameterName")]
        public string ParameterName { get; set; }

        [DataMember(Name = "bindingSource")]
        public ModuleParameterBindingSourceDto BindingSource { get; set; }
    }

    [DataContract]
    public sealed class ModuleParameterBindingSourceDto
    {
        [DataMember(Name = "bindingSourceType")]
        public string BindingSourceType { get; set; }
        /// <summary>
        /// PropertyName is carried under the key "value", not "propertyName", so payloads and code
        /// name this field differently.
        /// </summary>
        [DataMember(Name = "value")]
        public string PropertyName { get; set; }

        public static class SourceTypeCodes
        {
            public const string UrlQueryParameter = "UrlQueryParameter";
            public const string RequestHeader = "RequestHeader";
            public const string RequestBody = "RequestBody";
            public const string RequestIp = "RequestIp";
            public const string RequestUrl = "RequestUrl";
            public const string RequestHttpMethod = "RequestHttpMethod";
            public const string UrlPathSegmentParameter = "UrlPathSegmentParameter";
            public const string CustomValue = "CustomValue";
            public const string RequestIdentity = "RequestIdentity";
        }
    }
}
