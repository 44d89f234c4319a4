/*
 * Maps a projected shared connector to a space's web-connector DTO. Id, class and name come from
 * the original record and the note from its XML payload. The editor policy comes from
 * SharedConnectorsDtoBuilder, and any capsule form values are copied.
 */
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.Dto.V1.SpaceWebConnectors;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class SpaceWebConnectorsDtoBuilder
    {
        internal static SpaceWebConnectorDto ToSpaceWebConnectorDto(ProjectedSharedConnector projected)
        {
            var sc = projected.Original;
            // CapsuleFormValues stays null when the projection has none; otherwise a new
            // dictionary is built from its pairs.
            return new SpaceWebConnectorDto
            {
                RecordId = sc.Id,
                Class = sc.ConnectorData.Class,
                Name = sc.ConnectorData.Name,
                Note = ReadNoteFromXml(sc.ConnectorData.XmlValue),
                EditorPolicy = SharedConnectorsDtoBuilder.ToEditorPolicyDto(projected),
                CapsuleFormValues = projected.CapsuleFormValues?.ToDictionary(kv => kv.Key, kv => kv.Value)
            };
        }

        /// <summary>
        /// Returns the root element's Note attribute, or an empty string when the XML is null,
        /// empty or unparsable, or when it lacks the attribute; every exception from parsing or
        /// reading is swallowed.
        /// </summary>
        static string ReadNoteFromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return "";
            }
            try
            {
                var root = System.Xml.Linq.XDocument.Parse(xml).Root;
                return root!.GetXAttributeValue("Note", true, false) ?? "";
            }
            catch
            {
                return "";
            }
        }
    }
}
