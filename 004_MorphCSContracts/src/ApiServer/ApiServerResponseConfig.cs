/*
 * Describes how an API server response is sent, as JSON-serializable settings: whether the body is
 * a file or content, plus options for file downloads.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using static Morph.CSContracts.ApiServer.ApiServerResponseConfig;

namespace Morph.CSContracts.ApiServer
{

    public class ApiServerResponseConfig
    {
        ResponseBodyType responseBodyIsValue = ResponseBodyType.Content;
        FileDownloadConfiguration fileDownloadOptionsValue = new FileDownloadConfiguration();
        

        public ApiServerResponseConfig()
        {
           
        }


        /// <summary>
        /// With Populate and DefaultValue Content, JSON that lacks responseBodyIs deserializes to
        /// Content. StringEnumConverter reads and writes the enum by name rather than by number.
        /// </summary>
        [DefaultValue(ResponseBodyType.Content)]
        [JsonProperty("responseBodyIs", DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ResponseBodyType ResponseBodyIs
        {
            get { return responseBodyIsValue; }
            set { responseBodyIsValue = value; }
        }

        [JsonProperty("fileDownloadOptions")]
        public FileDownloadConfiguration FileDownloadOptions
        {
            get { return fileDownloadOptionsValue; }
            set { fileDownloadOptionsValue = value; }
        }

        public class FileDownloadConfiguration
        {
            bool deleteAfterDownloadValue = false;

            public FileDownloadConfiguration()
            {

            }

            /// <summary>
            /// When JSON omits deleteAfterDownload, Populate sets it to true, while an instance
            /// created in code starts out false.
            /// </summary>
            [DefaultValue(true)]
            [JsonProperty("deleteAfterDownload", DefaultValueHandling = DefaultValueHandling.Populate)]
            public bool DeleteAfterDownload
            {
                get { return deleteAfterDownloadValue; }
                set { deleteAfterDownloadValue = value; }
            }
        }

        public enum ResponseBodyType
        {                    
            /// <summary>
            /// Text shares the value 1 with Content, so both names parse to the same value.
            /// </summary>
            File = 0,
            Content = 1,
            /// <summary>The name the custom API server gives a body sent as content.</summary>
            Text = Content
        }
    }
}
