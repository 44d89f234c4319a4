/*
 * Converts the optional warnings XML of a finished run into a warnings collection DTO. An absent
 * option gives an empty DTO, and a root ErrorCode attribute gives a single error. Otherwise each
 * Warning child becomes an item with a message, a location and an ISO 8601 timestamp, ordered by
 * the IsForward flag, with truncation and count attributes copied from the root. Exceptions are
 * caught and returned as an error with code "Other".
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using System;
using System.Linq;
using System.Xml.Linq;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowWarningsCollectionDtoBuilder
    {
        public static WorkflowWarningsCollectionDto ToDto(Microsoft.FSharp.Core.FSharpOption<string> runsessionPayloadWarningsXml)
        {
            if (OptionExt.IsNone(runsessionPayloadWarningsXml)) { return new WorkflowWarningsCollectionDto(); }

            try
            {
                var warningsDoc = XElement.Parse(runsessionPayloadWarningsXml.Value);
                var generalErr = XmlUtil.GetXAttributeValue(warningsDoc, "ErrorCode");
                if (!string.IsNullOrEmpty(generalErr))
                {
                    return new WorkflowWarningsCollectionDto()
                    {
                        Error = new EventPayloadErrorDto()
                        {
                            ErrorCode = generalErr,
                            ErrorMessage = XmlUtil.GetXElementValue(warningsDoc, "Error")
                        }
                    };
                }
                // Evaluation is deferred, so each warning's timestamp is parsed at ToArray below.
                // That call is still inside the try, so a bad Timestamp is reported through the
                // catch rather than thrown to the caller.
                var warnings = warningsDoc.Elements("Warning").Select(x => new WarningsCollectionItemDto()
                {
                    Message = XmlUtil.GetXElementValue(x, "Message"),
                    Location = XmlUtil.GetXElementValue(x, "Location"),
                    Timestamp = DateTimeUtil.ParseISO8601Date(XmlUtil.GetXAttributeValue(x, "Timestamp"))
                });
                // Reversal applies only when IsForward reads as false; for example, warnings W1,
                // W2 end up in Values as W2, W1.
                if (!XmlUtil.GetXAttributeBoolValue(warningsDoc, "IsForward"))
                    warnings = warnings.Reverse();

                var warningsCollectionDto = new WorkflowWarningsCollectionDto()
                {
                    Values = warnings.ToArray(),
                    CollectionTruncated = XmlUtil.GetXAttributeBoolValue(warningsDoc, "CollectionTruncated"),
                    Count = XmlUtil.GetXAttributeIntValue(warningsDoc, "Count"),
                    TotalCount = XmlUtil.GetXAttributeIntValue(warningsDoc, "TotalCount"),
                };

                return warningsCollectionDto;
            }
            catch (Exception ex)
            {
                return new WorkflowWarningsCollectionDto()
                {
                    Error = new EventPayloadErrorDto()
                    {
                        ErrorCode = "Other",
                        ErrorMessage = ex.ToString()
                    }
                };
            }
        }
    }
}
