/*
 * Registers one mapper per board section type, each built from a shared base routine plus a small
 * section-specific detail routine. On write, SerializeSectionBase emits the common attributes
 * (DisplayName, HideTitle, optional Id) and a "Sections" child holding the section's items, then
 * calls the detail serializer to add type-specific attributes or children to the same element. On
 * read, DeserializeSectionBase creates the section with the common fields and items, then lets the
 * detail deserializer fill in the rest. Items are serialized and resolved through the shared
 * mapper tables, so every item element name must be registered as an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Boards.Tasks;
using Morph.Server.BusinessLogic.Boards.Text;
using Morph.Server.BusinessLogic.Boards.FileManager;
using Morph.Server.BusinessLogic.Catalog;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Boards.Serializer
{
    public static partial class BoardEntitySerializer
    {
        private static void RegisterSectionMappers()
        {
            // Each lambda pairs the shared base routine with one section's detail routine; the
            // element name passed here replaces the placeholder name given by
            // SerializeSectionBase.
            RegisterBoardMapper(new BoardMapper<IssuesSection>("IssuesSection", section => SerializeSectionBase<IssuesSection>(section, SerializeIssuesSectionDetail), element => DeserializeSectionBase<IssuesSection>(element, DeserializeIssuesSectionDetail)));
            RegisterBoardMapper(new BoardMapper<SpeedDialSection>("SpeedDialSection", section => SerializeSectionBase<SpeedDialSection>(section, SerializeSpeedDialSectionDetail), element => DeserializeSectionBase<SpeedDialSection>(element, DeserializeSpeedDialSectionDetail)));
            RegisterBoardMapper(new BoardMapper<TableSection>("TableSection", section => SerializeSectionBase<TableSection>(section, SerializeTableSectionDetail), element => DeserializeSectionBase<TableSection>(element, DeserializeTableSectionDetail)));
            RegisterBoardMapper(new BoardMapper<TextSection>("TextSection", section => SerializeSectionBase<TextSection>(section, SerializeTextSectionDetail), element => DeserializeSectionBase<TextSection>(element, DeserializeTextSectionDetail)));
            RegisterBoardMapper(new BoardMapper<MetricSection>("MetricSection", section => SerializeSectionBase<MetricSection>(section, SerializeMetricSectionDetail), element => DeserializeSectionBase<MetricSection>(element, DeserializeMetricSectionDetail)));
            RegisterBoardMapper(new BoardMapper<ChartsSection>("ChartsSection", section => SerializeSectionBase<ChartsSection>(section, SerializeChartsSectionDetail), element => DeserializeSectionBase<ChartsSection>(element, DeserializeChartsSectionDetail)));
            RegisterBoardMapper(new BoardMapper<TableauSection>("TableauSection", section => SerializeSectionBase<TableauSection>(section, SerializeTableauSectionDetail), element => DeserializeSectionBase<TableauSection>(element, DeserializeTableauSectionDetail)));
            RegisterBoardMapper(new BoardMapper<TasksSection>("TasksSection", section => SerializeSectionBase<TasksSection>(section, SerializeTasksSectionDetail), element => DeserializeSectionBase<TasksSection>(element, DeserializeTasksSectionDetail)));
            RegisterBoardMapper(new BoardMapper<FileManagerSection>("FileManagerSection", section => SerializeSectionBase<FileManagerSection>(section, SerializeFileManagerSectionDetail), element => DeserializeSectionBase<FileManagerSection>(element, DeserializeFileManagerSectionDetail)));
        }

        /// <summary>
        /// Issues sections carry only the common fields, so both detail routines do nothing.
        /// </summary>
        private static void DeserializeIssuesSectionDetail(XElement element, IssuesSection section)
        {
        }

        private static void SerializeIssuesSectionDetail(XElement element, IssuesSection section)
        {
        }

        /// <summary>
        /// The section comes in as BoardSection, and the cast to TSection at the end is what lets
        /// the typed detail serializer reach its own properties.
        /// </summary>
        private static XElement SerializeSectionBase<TSection>(BoardSection section, Action<XElement, TSection> serializer) where TSection : BoardSection
        {
            // DisplayName is always written, with null stored as an empty string; HideTitle is
            // always written.
            var result = new XElement("_discarded",
                       XmlUtil.CreateAttribute(nameof(section.DisplayName), section.DisplayName ?? string.Empty),
                       XmlUtil.CreateAttribute(nameof(section.HideTitle), section.HideTitle)
                       );

            // Id is optional: no attribute is written for null, and the reader turns a missing
            // attribute back into null.
            if (section.Id.HasValue)
            {
                result.Add(XmlUtil.CreateAttribute(nameof(section.Id), section.Id));
            }

            // Items sit in a child that is also named "Sections", the same name as the root
            // wrapper in SerializeSections, but it holds item elements, not sections.
            var itemResult = new XElement("Sections");

            foreach (var item in section.Items ?? [])
            {
                // The items go through the generic Serialize, so each one needs a registered
                // mapper for its exact runtime type, or the whole section fails.
                itemResult.Add(Serialize(item));
            }

            result.Add(itemResult);

            // The detail serializer runs after the common attributes and the items are in place
            // and adds its content to the same element.
            serializer.Invoke(result, section as TSection);

            return result;
        }

        private static TSection DeserializeSectionBase<TSection>(XElement element, Action<XElement, TSection> deserializeSectionDetail) where TSection : BoardSection, new()
        {
            // Items are resolved as BoardSectionItem, so a section element nested inside a
            // section's "Sections" child throws; a missing child gives an empty list.
            var result = new TSection()
            {
                DisplayName = XmlUtil.GetXAttributeValue(element, nameof(BoardSection.DisplayName), allowEmpty: true),
                HideTitle = XmlUtil.GetXAttributeBoolValue(element, nameof(BoardSection.HideTitle), false),
                Id = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(BoardSection.Id)),
                Items = element.Element("Sections")?.Elements().Select(Deserialize<BoardSectionItem>).ToList() ?? new List<BoardSectionItem>()
            };

            // The detail routine runs last, so it sees the base fields already set and could
            // overwrite them.
            deserializeSectionDetail.Invoke(element, result);

            return result;
        }

        private static void SerializeMetricSectionDetail(XElement element, MetricSection result)
        {
            // RowCount is optional; when it is absent, GetXAttributeNullableIntValue turns it back
            // into null.
            if (result.RowCount.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.RowCount), result.RowCount));
            }
        }

        private static void DeserializeMetricSectionDetail(XElement element, MetricSection result)
        {
            result.RowCount = XmlUtil.GetXAttributeNullableIntValue(element, nameof(result.RowCount));
        }

        private static void SerializeSpeedDialSectionDetail(XElement element, SpeedDialSection result)
        {
            if (result.RowCount.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.RowCount), result.RowCount));
            }
        }

        private static void DeserializeSpeedDialSectionDetail(XElement element, SpeedDialSection result)
        {
            result.RowCount = XmlUtil.GetXAttributeNullableIntValue(element, nameof(result.RowCount));
        }

        /// <summary>
        /// Source is always written; DsetFilePath is skipped when null or empty, and CatalogItemId
        /// when null.
        /// </summary>
        private static void SerializeTableSectionDetail(XElement element, TableSection result)
        {
            element.Add(XmlUtil.CreateAttribute(nameof(result.Source), result.Source));
            if (!string.IsNullOrEmpty(result.DsetFilePath))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.DsetFilePath), result.DsetFilePath));
            }

            if (result.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.CatalogItemId), result.CatalogItemId));
            }
        }

        private static void DeserializeTableSectionDetail(XElement element, TableSection result)
        {
            // A missing Source attribute falls back to ServerFile.
            result.Source = XmlUtil.GetXAttributeEnumValue(element, nameof(result.Source), TableSectionSource.ServerFile);
            result.DsetFilePath = XmlUtil.GetXAttributeValue(element, nameof(result.DsetFilePath));
            result.CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(result.CatalogItemId));
        }

        private static void SerializeChartsSectionDetail(XElement element, ChartsSection result)
        {
            element.Add(XmlUtil.CreateAttribute(nameof(result.Source), result.Source));
            if (!string.IsNullOrEmpty(result.DsetFilePath))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.DsetFilePath), result.DsetFilePath));
            }

            if (result.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.CatalogItemId), result.CatalogItemId));
            }

            // The "ChartNames" child is always written; a null set produces an empty element.
            var names = new XElement("ChartNames");

            foreach (var name in result.ChartNames ?? new HashSet<string>())
            {
                names.Add(new XElement("ChartName", name));
            }

            element.Add(names);
        }

        private static void DeserializeChartsSectionDetail(XElement element, ChartsSection result)
        {
            result.Source = XmlUtil.GetXAttributeEnumValue(element, nameof(result.Source), ChartsSectionSource.ServerFile);
            result.DsetFilePath = XmlUtil.GetXAttributeValue(element, nameof(result.DsetFilePath));
            result.CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(result.CatalogItemId));

            // Names are read into a HashSet, so repeated "ChartName" elements collapse into one; a
            // missing "ChartNames" child gives an empty set.
            var names = new HashSet<string>();

            foreach (var name in element.Element("ChartNames")?.Elements("ChartName") ?? [])
            {
                names.Add(name.Value);
            }

            result.ChartNames = names;
        }

        private static void SerializeTableauSectionDetail(XElement element, TableauSection result)
        {
            if (result.CatalogItemId.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.CatalogItemId), result.CatalogItemId));
            }

            // Toolbar is always written, and the reader defaults it to Hidden when absent.
            element.Add(XmlUtil.CreateAttribute(nameof(result.Toolbar), result.Toolbar));
        }

        private static void DeserializeTableauSectionDetail(XElement element, TableauSection result)
        {
            result.CatalogItemId = XmlUtil.GetXAttributeNullableGuidValue(element, nameof(result.CatalogItemId));
            result.Toolbar = XmlUtil.GetXAttributeEnumValue(element, nameof(TableauSection.Toolbar), Tableau.TableauSectionToolbar.Hidden);
        }

        private static void SerializeTextSectionDetail(XElement element, TextSection result)
        {
            if (result.Height.HasValue)
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.Height), result.Height));
            }

            // HeightUnit and ContentFormat are always written; when they are absent, the reader
            // uses Lines and PlainText.
            element.Add(XmlUtil.CreateAttribute(nameof(result.HeightUnit), result.HeightUnit));
            element.Add(XmlUtil.CreateAttribute(nameof(result.ContentFormat), result.ContentFormat));
            if (result.Content != null)
            {
                // Content is written as child element text rather than an attribute, and it is
                // omitted when null.
                element.Add(new XElement(nameof(result.Content), result.Content));
            }
        }

        private static void DeserializeTextSectionDetail(XElement element, TextSection result)
        {
            // Height is read back as a nullable double, so a missing attribute leaves it without a
            // value.
            result.Height = XmlUtil.GetXAttributeDoubleValue(element, nameof(result.Height));
            result.HeightUnit = XmlUtil.GetXAttributeEnumValue(element, nameof(result.HeightUnit), TextSectionHeightUnit.Lines);
            result.ContentFormat = XmlUtil.GetXAttributeEnumValue(element, nameof(result.ContentFormat), TextSectionContentFormat.PlainText);
            result.Content = XmlUtil.GetXElementValue(element, nameof(result.Content));
        }

        private static void SerializeFileManagerSectionDetail(XElement element, FileManagerSection result)
        {
            // Source is always written, while FolderPath, ConnectorName and PartitionName are each
            // skipped when null or empty.
            element.Add(XmlUtil.CreateAttribute(nameof(result.Source), result.Source));

            if (!string.IsNullOrEmpty(result.FolderPath))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.FolderPath), result.FolderPath));
            }

            if (!string.IsNullOrEmpty(result.ConnectorName))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.ConnectorName), result.ConnectorName));
            }

            if (!string.IsNullOrEmpty(result.PartitionName))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.PartitionName), result.PartitionName));
            }
        }

        private static void DeserializeFileManagerSectionDetail(XElement element, FileManagerSection result)
        {
            // A missing Source falls back to PublicFolder, and any missing path or name is read as
            // GetXAttributeValue's result for an absent attribute.
            result.Source = XmlUtil.GetXAttributeEnumValue(element, nameof(result.Source), FileManagerSectionSource.PublicFolder);
            result.FolderPath = XmlUtil.GetXAttributeValue(element, nameof(result.FolderPath));
            result.ConnectorName = XmlUtil.GetXAttributeValue(element, nameof(result.ConnectorName));
            result.PartitionName = XmlUtil.GetXAttributeValue(element, nameof(result.PartitionName));
        }

        private static void SerializeTasksSectionDetail(XElement element, TasksSection result)
        {
            element.Add(XmlUtil.CreateAttribute(nameof(result.Source), result.Source));
            // Unlike the other optional strings in this file, a GroupName made only of whitespace
            // is also left out.
            if (!string.IsNullOrWhiteSpace(result.GroupName))
            {
                element.Add(XmlUtil.CreateAttribute(nameof(result.GroupName), result.GroupName));
            }

            element.Add(XmlUtil.CreateAttribute(nameof(result.HideOthersWorkflows), result.HideOthersWorkflows));
        }

        private static void DeserializeTasksSectionDetail(XElement element, TasksSection result)
        {
            // A missing Source falls back to NoGroupTasks, and a missing HideOthersWorkflows falls
            // back to false.
            result.Source = XmlUtil.GetXAttributeEnumValue(element, nameof(result.Source), TasksSectionSource.NoGroupTasks);
            result.GroupName = XmlUtil.GetXAttributeValue(element, nameof(result.GroupName));
            result.HideOthersWorkflows = XmlUtil.GetXAttributeBoolValue(element, nameof(result.HideOthersWorkflows), false);
        }
    }
}
