/*
 * Converts the optional statuses XML of a finished run into a statuses collection DTO. An absent
 * option gives an empty DTO, and a root ErrorCode gives a single error. Otherwise Status children
 * become items with a message and an ISO 8601 timestamp, and the root's truncation and count
 * attributes are copied over. Any failure while reading is caught and reported with error code
 * "Other".
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using System;
using System.Linq;
using System.Xml.Linq;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowStatusesCollectionDtoBuilder
    {
        public static WorkflowStatusesCollectionDto ToDto(Microsoft.FSharp.Core.FSharpOption<string> runsessionPayloadStatusesXml)
        {
            if (OptionExt.IsNone(runsessionPayloadStatusesXml)) { return new WorkflowStatusesCollectionDto(); }

            try
            {
                var statusesDoc = XElement.Parse(runsessionPayloadStatusesXml.Value);

                var generalErr = XmlUtil.GetXAttributeValue(statusesDoc, "ErrorCode");
                if (!string.IsNullOrEmpty(generalErr))
                {
                    return new WorkflowStatusesCollectionDto()
                    {
                        Error = new EventPayloadErrorDto()
                        {
                            ErrorCode = generalErr,
                            ErrorMessage = XmlUtil.GetXElementValue(statusesDoc, "Error")
                        }
                    };
                }

                // The Select is lazy, so timestamp parsing only runs when ToArray is called below.
                // That call is still inside the try, so a parse failure there is also caught.
                var statuses = statusesDoc.Elements("Status").Select(x => new StatusesCollectionItemDto()
                {
                    Message = XmlUtil.GetXElementValue(x, "Message"),
                    Timestamp = DateTimeUtil.ParseISO8601Date(XmlUtil.GetXAttributeValue(x, "Timestamp"))
                });
                // When IsForward reads as false the items are reversed, so Status elements A, B, C
                // arrive in the DTO as C, B, A; when it reads as true they keep document order.
                if (!XmlUtil.GetXAttributeBoolValue(statusesDoc, "IsForward"))
                    statuses = statuses.Reverse();

                var statusesCollectionDto = new WorkflowStatusesCollectionDto()
                {
                    Values = statuses.ToArray(),
                    CollectionTruncated = XmlUtil.GetXAttributeBoolValue(statusesDoc, "CollectionTruncated"),
                    Count = XmlUtil.GetXAttributeIntValue(statusesDoc, "Count"),
                    TotalCount = XmlUtil.GetXAttributeIntValue(statusesDoc, "TotalCount"),
                };

                return statusesCollectionDto;
            }
            catch (Exception ex)
            {
                return new WorkflowStatusesCollectionDto()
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
