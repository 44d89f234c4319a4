/*
 * Registers one mapper per board item type and provides each one's pair of functions that write an
 * item as XML attributes and child elements and read it back. Each serializer builds an element
 * with a throwaway name, and BoardMapper then renames it to the registered name, so these
 * functions only fill in content. Optional values are left out when null, and the deserializers
 * rebuild them from missing attributes, often with a default. Nested lists such as catalog
 * parameters and state rules are written as child elements and read back as lists or arrays that
 * are never null.
 */
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Catalog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Boards.Serializer
{
    public static partial class BoardEntitySerializer
    {
        private static void RegisterItemMappers()
        {
            // Each element name given here becomes the XML element name for that item type and
            // must not clash with any section name registered in RegisterSectionMappers.
            RegisterBoardMapper(new BoardMapper<BoardSectionPlaceholderItem>("PlaceholderItem", SerializePlaceholderItem, DeserializePlaceholderItem));
            RegisterBoardMapper(new BoardMapper<MetricSectionItem>("MetricSectionItem", SerializeMetricSectionItem, DeserializeMetricSectionItem));
            RegisterBoardMapper(new BoardMapper<StateSectionItem>("StateSectionItem", SerializeStateSectionItem, DeserializeStateSectionItem));
            RegisterBoardMapper(new BoardMapper<SharedMemorySectionItem>("SharedMemorySectionItem", SerializeSharedMemorySectionItem, DeserializeSharedMemorySectionItem));
            RegisterBoardMapper(new BoardMapper<SharedMemoryStateSectionItem>("SharedMemoryStateSectionItem", SerializeSharedMemoryStateSectionItem, DeserializeSharedMemoryStateSectionItem));
            RegisterBoardMapper(new BoardMapper<SpeedDialCatalogItem>("SpeedDialCatalogItem", SerializeSpeedDialCatalogItem, DeserializeSpeedDialCatalogItem));
            RegisterBoardMapper(new BoardMapper<SpeedDialServerPathItem>("SpeedDialServerPathItem", SerializeSpeedDialServerPathItem, DeserializeSpeedDialServerPathItem));
            RegisterBoardMapper(new BoardMapper<SpeedDialUrlItem>("SpeedDialUrlItem", SerializeSpeedDialUrlItem, DeserializeSpeedDialUrlItem));
        }

        private static XElement SerializeMetricSectionItem(MetricSectionItem result)
        {
            // The "_discard" name is replaced with "MetricSectionItem" by BoardMapper.Serialize,
            // so it never appears in stored XML.
            var element = new XElement("_discard");

            // A missing CatalogItemId writes no attribute, and the reader turns a missing
            // attribute back into null.
            if (result.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.CatalogItemId), result.CatalogItemId.Value));
            }

            return element;
        }

        private static MetricSectionItem DeserializeMetricSectionItem(XElement element)
        {
            return new MetricSectionItem()
            {
                CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(MetricSectionItem.CatalogItemId))
            };
        }

        private static XElement SerializeStateSectionItem(StateSectionItem result)
        {
            var element = new XElement("_discard");

            if (result.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.CatalogItemId), result.CatalogItemId.Value));
            }

            return element;
        }

        private static StateSectionItem DeserializeStateSectionItem(XElement element)
        {
            // nameof(MetricSectionItem.CatalogItemId) gives the same string "CatalogItemId" that
            // SerializeStateSectionItem writes, so the round trip still matches.
            return new StateSectionItem()
            {
                CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(MetricSectionItem.CatalogItemId))
            };
        }

        private static XElement SerializePlaceholderItem(BoardSectionPlaceholderItem result)
        {
            // The placeholder carries no data: its element has no content, and reading it ignores
            // the element entirely.
            return new XElement("_discard");
        }

        private static BoardSectionPlaceholderItem DeserializePlaceholderItem(XElement element)
        {
            return new BoardSectionPlaceholderItem();
        }

        private static XElement SerializeSpeedDialCatalogItem(SpeedDialCatalogItem source)
        {
            var element = new XElement("_discard");

            if (source.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.CatalogItemId), source.CatalogItemId.Value));
            }

            if (source.Label != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.Label), source.Label));
            }

            // Both flags are always written, and on reading they default to false when absent.
            element.Add(XmlUtil.CreateAttribute(nameof(source.UseNonDefaultParameters), source.UseNonDefaultParameters));
            element.Add(XmlUtil.CreateAttribute(nameof(source.PromptForParameters), source.PromptForParameters));

            // The "Parameters" child is written only for a non-empty list; the reader returns an
            // empty list both when the list was empty and when it was null.
            if (source.Parameters is { Count: > 0 })
            {
                var parameters = new XElement("Parameters");

                foreach (var parameter in source.Parameters)
                {
                    // A null parameter name is stored as an empty attribute, so it comes back as
                    // an empty string, not null.
                    var parameterElement = new XElement("Parameter", XmlUtil.CreateAttribute(nameof(parameter.Name), parameter.Name ?? string.Empty));

                    // Each value becomes its own "Value" child, which keeps both the order and
                    // duplicates; a null Values collection writes no children and reads back as an
                    // empty array.
                    foreach (var value in parameter.Values ?? [])
                    {
                        // A null value is written as empty text, so Values ["a", null] come back
                        // as ["a", ""].
                        parameterElement.Add(new XElement("Value", value ?? string.Empty));
                    }

                    parameters.Add(parameterElement);
                }

                element.Add(parameters);
            }

            return element;
        }

        private static SpeedDialCatalogItem DeserializeSpeedDialCatalogItem(XElement source)
        {
            // Parameters are rebuilt from "Parameters/Parameter" children, with each parameter's
            // "Value" children collected in document order.
            return new SpeedDialCatalogItem()
            {
                CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(source, nameof(SpeedDialCatalogItem.CatalogItemId)),
                Label = XmlUtil.GetXAttributeValue(source, nameof(SpeedDialCatalogItem.Label), allowEmpty: false),
                UseNonDefaultParameters = XmlUtil.GetXAttributeBoolValue(source, nameof(SpeedDialCatalogItem.UseNonDefaultParameters), false),
                PromptForParameters = XmlUtil.GetXAttributeBoolValue(source, nameof(SpeedDialCatalogItem.PromptForParameters), false),
                Parameters = source.Element("Parameters")?.Elements("Parameter")
                    .Select(parameterElement => new SpeedDialCatalogParameter()
                    {
                        Name = XmlUtil.GetXAttributeValue(parameterElement, nameof(SpeedDialCatalogParameter.Name), allowEmpty: true),
                        Values = parameterElement.Elements("Value")
                            .Select(valueElement => valueElement.Value)
                            .ToArray()
                    }).ToList() ?? new List<SpeedDialCatalogParameter>()
            };
        }

        private static XElement SerializeSpeedDialServerPathItem(SpeedDialServerPathItem source)
        {
            var element = new XElement("_discard");

            if (source.ServerPath != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.ServerPath), source.ServerPath));
            }

            // PathType is always written, and when it is absent the reader falls back to
            // ServerFolder.
            element.Add(XmlUtil.CreateAttribute(nameof(source.PathType), source.PathType));

            return element;
        }

        private static SpeedDialServerPathItem DeserializeSpeedDialServerPathItem(XElement source)
        {
            return new SpeedDialServerPathItem()
            {
                ServerPath = XmlUtil.GetXAttributeValue(source, nameof(SpeedDialServerPathItem.ServerPath)),
                PathType = XmlUtil.GetXAttributeEnumValue(source, nameof(SpeedDialServerPathItem.PathType), SpeedDialServerPathType.ServerFolder)
            };
        }

        private static XElement SerializeSpeedDialUrlItem(SpeedDialUrlItem source)
        {
            var element = new XElement("_discard");

            // Url and Label are each written only when non-null, so a missing attribute is what
            // the reader sees for a null value.
            if (source.Url != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.Url), source.Url));
            }

            if (source.Label != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.Label), source.Label));
            }

            return element;
        }

        private static SpeedDialUrlItem DeserializeSpeedDialUrlItem(XElement source)
        {
            return new SpeedDialUrlItem()
            {
                Url = XmlUtil.GetXAttributeValue(source, nameof(SpeedDialUrlItem.Url)),
                Label = XmlUtil.GetXAttributeValue(source, nameof(SpeedDialUrlItem.Label))
            };
        }

        private static XElement SerializeSharedMemorySectionItem(SharedMemorySectionItem source)
        {
            var element = new XElement("_discard");

            if (source.DisplayName != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.DisplayName), source.DisplayName));
            }

            if (source.SharedMemoryKey != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.SharedMemoryKey), source.SharedMemoryKey ?? string.Empty));
            }

            if (source.FormatDefinition != null)
            {
                // The format is written as a child element named "FormatDefinition" by
                // CatalogMapping, not as an attribute.
                element.Add(CatalogMapping.SerializeMetricFormat(source.FormatDefinition, nameof(SharedMemorySectionItem.FormatDefinition)));
            }

            return element;
        }

        private static SharedMemorySectionItem DeserializeSharedMemorySectionItem(XElement source)
        {
            var formatElement = source.Element(nameof(SharedMemorySectionItem.FormatDefinition));
            // A missing FormatDefinition element gives a new default CatalogMetricFormat, so a
            // null format comes back as a default instance instead of null.
            var format = formatElement != null ? CatalogMapping.DeserializeMetricFormat(formatElement) : new CatalogMetricFormat();

            return new SharedMemorySectionItem()
            {
                DisplayName = XmlUtil.GetXAttributeValue(source, nameof(SharedMemorySectionItem.DisplayName)),
                SharedMemoryKey = XmlUtil.GetXAttributeValue(source, nameof(SharedMemorySectionItem.SharedMemoryKey)),
                FormatDefinition = format,
            };
        }

        private static XElement SerializeSharedMemoryStateSectionItem(SharedMemoryStateSectionItem source)
        {
            var element = new XElement("_discard");

            if (source.DisplayName != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.DisplayName), source.DisplayName));
            }

            if (source.SharedMemoryKey != null)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(source.SharedMemoryKey), source.SharedMemoryKey ?? string.Empty));
            }

            // The "Rules" element is always written, even when it is empty or Rules is null.
            var rules = new XElement("Rules");

            foreach (var rule in source.Rules ?? [])
            {
                // Each rule always gets all three attributes; a null Value or MeaningKey is stored
                // as an empty string and read back as such.
                rules.Add(
                    new XElement("Rule",
                        new XAttribute(nameof(rule.Predicate), rule.Predicate),
                        new XAttribute(nameof(rule.Value), rule.Value ?? string.Empty),
                        new XAttribute(nameof(rule.MeaningKey), rule.MeaningKey ?? string.Empty)));
            }

            element.Add(rules);

            return element;
        }

        private static SharedMemoryStateSectionItem DeserializeSharedMemoryStateSectionItem(XElement source)
        {
            // A missing "Rules" element gives an empty array; a rule with no Predicate attribute
            // defaults to Equals.
            var rules = source.Element("Rules")?.Elements("Rule").Select(rule => new CatalogStateRule()
            {
                Predicate = XmlUtil.GetXAttributeEnumValue(rule, nameof(CatalogStateRule.Predicate), CatalogStatePredicateType.Equals),
                Value = XmlUtil.GetXAttributeValue(rule, nameof(CatalogStateRule.Value), allowEmpty: true),
                MeaningKey = XmlUtil.GetXAttributeValue(rule, nameof(CatalogStateRule.MeaningKey), allowEmpty: true)
            }).ToArray() ?? [];

            return new SharedMemoryStateSectionItem()
            {
                DisplayName = XmlUtil.GetXAttributeValue(source, nameof(SharedMemoryStateSectionItem.DisplayName)),
                SharedMemoryKey = XmlUtil.GetXAttributeValue(source, nameof(SharedMemoryStateSectionItem.SharedMemoryKey)),
                Rules = rules
            };
        }
    }
}
