/*
 * Holds the update-mode settings of an Airtable command. These settings are whether cells with no
 * loaded value are cleared, whether Airtable's automatic type conversion is disabled, and how
 * source columns map to target columns. The column mapping mode gates the mappings: validation,
 * column-name collection, reading and saving touch ColumnMappings only in Explicit mode. The
 * settings belong to one AirtableCommandAction, which supplies the input dataset for validation
 * and is swapped on Clone. GenerateDocumentation turns the same settings into prose and, for
 * explicit mappings, a table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    using Table = Morph.CSContracts.Documentation.Table;
    public partial class AirtableCommandUpdate
    {
        /// <summary>
        /// The owning action is set only here, since its setter is private; Clone builds a new
        /// object to attach the settings to another action.
        /// </summary>
        public AirtableCommandUpdate(AirtableCommandAction action)
        {
            this.SetAction(action);
        }

        public bool RemoveNotUpdatedRowValues { get; set; } = false;
        public bool DisableAutomaticTypecast { get; set; } = false;
        public ExportDbColumnMappingMode ColumnMappingMode { get; set; } = ExportDbColumnMappingMode.Automatic;
        public ColumnMappingCollection ColumnMappings { get; set; } = new ColumnMappingCollection();
        public AirtableCommandAction Action { get; private set; }

        private void SetAction(AirtableCommandAction a)
        {
            this.Action = a;
        }
        
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Automatic mode has nothing to check; explicit mappings are validated against the
            // action's first input dataset.
            if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                this.ColumnMappings.ValidateProperties(res, this.Action.FirstInput);
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // Only the source-side names, Name1, are reported, and only in Explicit mode.
                refColumnNames.AddRange(this.ColumnMappings.Select(cm => cm.Name1));
            }
        }

        public void Read(XElement data)
        {
            // Missing attributes read as false, false and Automatic.
            this.RemoveNotUpdatedRowValues = XmlUtil.GetXAttributeBoolValue(data, XML_ATTR_AIRTABLECOMMANDEXPORT_REMOVE_NOT_UPDATED_ROW_VALUES, false);
            this.DisableAutomaticTypecast = XmlUtil.GetXAttributeBoolValue(data, XML_ATTR_AIRTABLECOMMANDEXPORT_DISABLE_AUTOMATIC_TYPECAST, false);
            this.ColumnMappingMode = XmlUtil.GetXAttributeEnumValue(data, XML_ATTR_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGMODE, ExportDbColumnMappingMode.Automatic);

            if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // In Automatic mode the mappings are not read, so ColumnMappings keeps whatever it
                // held before Read.
                this.ColumnMappings.Read(data.Element(XML_ELEK_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGS));
            }
        }

        public XElement Save(string name)
        {
            var res = new XElement(
                name,
                XmlUtil.CreateAttribute(XML_ATTR_AIRTABLECOMMANDEXPORT_REMOVE_NOT_UPDATED_ROW_VALUES, this.RemoveNotUpdatedRowValues),
                XmlUtil.CreateAttribute(XML_ATTR_AIRTABLECOMMANDEXPORT_DISABLE_AUTOMATIC_TYPECAST, this.DisableAutomaticTypecast),
                XmlUtil.CreateAttribute(XML_ATTR_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGMODE, this.ColumnMappingMode)
            );

            // Mappings are written only in Explicit mode, so mappings held while in Automatic mode
            // are not persisted.
            if (this.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                res.Add(this.ColumnMappings.Save(XML_ELEK_AIRTABLECOMMANDEXPORT_COLUMNMAPPINGS));
            }

            return res;
        }

        public AirtableCommandUpdate Clone(AirtableCommandAction action)
        {
            // ColumnMappings is cloned so edits to the copy don't reach the original's mappings.
            return new AirtableCommandUpdate(action)
            {
                RemoveNotUpdatedRowValues = this.RemoveNotUpdatedRowValues,
                DisableAutomaticTypecast = this.DisableAutomaticTypecast,
                ColumnMappingMode = this.ColumnMappingMode,
                ColumnMappings = this.ColumnMappings.Clone()
            };
        }

        public void GenerateDocumentation(Step step)
        {
            // This paragraph is always emitted; its wording depends on RemoveNotUpdatedRowValues.
            step.AddParagraph("When Update mode is active, " + (this.RemoveNotUpdatedRowValues ? "Morph will remove the value in every target cell that does not have a corresponding value in the table loaded by Morph" : "target cells which don't have a corresponding value in the table loaded by Morph will be preserved"));

            if (this.DisableAutomaticTypecast)
            {
                step.AddParagraph($"Morph will disable Airtable's automatic type conversion which, by default, will attempt to parse values and insert them as the most appropriate Airtable type.");
            }

            if (this.ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
            {
                step.AddParagraph($"Morph will apply a simple heuristic to determine the mapping between columns of the staging table (source) and the columns of the table in Postgre (target). It will map columns which have strings showing highly probable similarity-");
                // Automatic mode ends here, so no mapping table is produced.
                return;
            }

            step.AddParagraph($"Column Mapping is explicit, which means that the following columns of the staging table (source) will be mapped to the following columns of the table in Postgre (target)-");
            // Two-column table: a header row first, then one row per mapping in collection order.
            var colMappingTable = new Table(2);
            colMappingTable.AddRow("Staging table column", "Postgre table column");
            foreach (var foo in this.ColumnMappings)
            {
                colMappingTable.AddRow(
                    new Paragraph(foo.Name1),
                    new Paragraph(foo.Name2)
                );
            }
            step.Items.Add(colMappingTable);
        }
    }
}
