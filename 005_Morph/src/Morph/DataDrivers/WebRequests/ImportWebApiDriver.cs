/*
 * Turns an HTTP response from a web API call into the fields of one dataset, overriding the base
 * driver's ParseResponseAsync hook. It checks the status, requires a content type and a non-blank
 * body, and then picks JSON or XML. The choice comes from the content type first and, when that
 * names neither format, from inspecting the body. The chosen format goes to the JSON or XML import
 * driver with fixed options. The dense parsing flag set in the constructor affects only the JSON
 * path.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Json;
using Morph.DataDrivers.Xml;
using Morph.CSContracts.Localization;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public class ImportWebApiDriver : WebRequestDriverBase
    {
        /// <summary>
        /// Ignore sparsed rows during json serialization
        /// </summary>
        private readonly bool denseJsonParse;

        public ImportWebApiDriver(HttpClient httpClient, WebLocationDataConnector webLocationDataConnector, bool isDenseJsonParse) : 
            base(httpClient, webLocationDataConnector)
        {
            this.denseJsonParse = isDenseJsonParse;
        }

        public bool IsDenseJsonParse
        {
            get
            {
                return this.denseJsonParse;
            }
        }

        /// <summary>
        /// Deserializes a JSON string to dataset fields
        /// </summary>
        private Field[] DeserializeJson(string jsonString, CancellationToken cancellationToken)
        {
            // The options import from the JSON root with every path loaded and no child selection,
            // naming columns in array item format; only IsDenseParse varies between drivers.
            JsonImportDriverOptions options = new()
            {
                JsonPath = string.Empty,
                ColumnNamesMode = ParseJsonColumnNamesMode.ArrayItemFormat,
                IsDenseParse = IsDenseJsonParse,
                LoadAllPaths = true,
                SelectedChildPaths = null
            };
            JsonImportDriver jsonImport = new(options, cancellationToken);
            // The import result is reduced to a single dataset's fields, which is what
            // ParseResponseAsync returns.
            return jsonImport.ImportFromText(jsonString).SingleDataset();
        }

        /// <summary>
        /// Deserializes an xml string to dataset fields
        /// </summary>
        private Field[] DeserializeXml(string xmlString, CancellationToken cancellationToken)
        {
            // The invariant culture and "." give locale-independent numbers, and DTDs are
            // prohibited. Path "/" starts at the document root (it stood as "\\", which is no XPath
            // and which XmlDocument.GetRowsForPath does not take for the root).
            XmlImportDriverOptions optix = new()
            {
                CultureInfo = System.Globalization.CultureInfo.InvariantCulture,
                DecimalSeparator = '.',
                DtdProcessing = System.Xml.DtdProcessing.Prohibit,
                ParseAllAsText = false,
                LoadAllColumns = true,
                ColumnNames = null,
                Path = "/"
            };
            // XML is imported with the options above and, as with JSON, only one dataset's fields
            // are returned.
            XmlImportDriver xmlImport = new(optix, cancellationToken);
            return xmlImport.ImportFromText(xmlString).SingleDataset();
        }

        private string Localize(string valueToLocalize)
        {
            // Messages are translated with this driver instance passed as the localization
            // context.
            return Localizer.Localize(this, valueToLocalize);
        }

        internal override async Task<Field[]> ParseResponseAsync(WebRequestMessage requestMessage, HttpResponseMessage responseMessage, CancellationToken cancellationToken)
        {
            // The status is checked first, before the content type or the body is looked at.
            EnsureSuccessStatusCode(responseMessage);

            // A missing Content-Type header gives null here and is rejected in the same way as an
            // empty one.
            string header = responseMessage.Content.Headers?.ContentType?.ToString()!;
            if (string.IsNullOrEmpty(header))
            {
                throw new Exception(Localize("Content type not set in the HttpResponseMessage."));
            }

            // The body is read as a string once, and the same buffer serves both type detection
            // and parsing.
            string stringBuffer = await ReadAsStringSafeAsync(responseMessage.Content);
            if (string.IsNullOrWhiteSpace(stringBuffer))
            {
                throw new Exception(Localize("Content type not set in the HttpResponseMessage."));
            }

            bool isJson = false;
            bool isXml = false;
            // Matching uses Contains, so a value such as "application/json; charset=utf-8" still
            // matches, and JSON is tested before XML. A type like "application/problem+json"
            // matches neither and falls through to body inspection.
            if (header.Contains("text/json")
                || header.Contains("application/json")
                || header.Contains("application/javascript"))
            {
                isJson = true;
            }
            else if (header.Contains("text/xml") || header.Contains("application/xml"))
            {
                isXml = true;
            }
            else
            {
                // checking buffer contents in case content is `unknown` or mimetype could not be determined
                // 1. check if it is json formatted
                if (JsonHelper.isJsonContainer(stringBuffer))
                {
                    isJson = true;
                }
                else
                {
                    // 2. try to parse text to xml document to determine type is xml or not
                    try
                    {
                        // A parse that succeeds with DTDs prohibited is the only evidence used for
                        // XML; the parsed document is discarded, and any exception leaves both
                        // flags false.
                        Xml.XmlDocument.ReadText(stringBuffer, System.Xml.DtdProcessing.Prohibit);
                        isXml = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (isJson)
            {
                return DeserializeJson(stringBuffer, cancellationToken);
            }
            if (isXml)
            {
                return DeserializeXml(stringBuffer, cancellationToken);
            }
            // Reached when neither the header nor the body inspection identified JSON or XML.
            throw new Exception(Localize("Unknown response content type. Import Xml/Json action supports only text, xml and json formats. Please change the parsing mode as necessary."));
        }
    }
}
