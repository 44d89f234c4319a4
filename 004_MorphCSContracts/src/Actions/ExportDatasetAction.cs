/*
 * Holds the settings of a step that writes the current dataset to a file: a local typified path in
 * Local mode, or a server path in Server mode, reached either through a data connector or through
 * the shared server link. Columns can optionally be encrypted under a password, either all of them
 * or a named subset, and custom name/text properties can be attached. Mode decides which group of
 * fields is validated, described, documented, read, saved and scanned for column and parameter
 * names. Fields of the inactive mode keep their values but are ignored by those members, while
 * Clone copies everything. ReadOverride and Save use the same attribute and element names under
 * the same conditions.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.DataServices.Expressions;
using Morph.CSContracts.DataConnectors;
using Util = Morph.CSContracts.Util;
using Res = Morph.CSContracts.Strings;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an action that export data into a file.
    /// </summary>
    
    [DisplayName("Export dataset")]
    [HelpTopic("exportdataset")]
    [MiniHelp("Export dataset into a file in native TordaNix format.")]
    [ActionCategory("Export", "File")]
    [ActionCapability(ActionCapability.ExportData)]
    [System(KnownSystem.TordaNixServer, KnownSystem.TordaNixDataset)]
    public class ExportDatasetAction : ActionBase, IActionWithDataConnector<MorphServerDataConnector>, IActionWithPathDependencies
    {

        /// <summary>
        /// Selects the Local branch (FileName, FileExistsOption) or the Server branch
        /// (UseServerLink, DataConnectorDefinition, ServerFilePath, ServerFileExistsOption). Local
        /// is both the default here and the fallback when the saved 'mode' attribute is missing.
        /// </summary>
        DatasetImportExportMode mode = DatasetImportExportMode.Local;

        TypifiedPath fileName = new TypifiedPath();
        /// <summary>
        /// Local-mode counterpart of ServerFileExistsOption; it is written and read only while Mode
        /// is Local.
        /// </summary>
        FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;
        /// <summary>
        /// AppendMode and ExportMode belong to neither branch: they are saved and read in both
        /// modes.
        /// </summary>
        DatasetAppendMode appendMode = DatasetAppendMode.Fail;
        DatasetExportMode exportMode = DatasetExportMode.CreateOrOverwrite;

        /// <summary>
        /// When true in Server mode, the connector definition is not validated, saved, read or
        /// scanned for parameter names, and the explicit IActionWithDataConnector getter returns
        /// null.
        /// </summary>
        bool useServerLink = false;
        /// <summary>
        /// Backing field of DataConnectorDefinition, used only in Server mode without the server
        /// link.
        /// </summary>
        DataConnectorDefinition sharedDataConnectorName = new DataConnectorDefinition();

        TypifiedText serverFilePath = new TypifiedText(TypifiedTextType.Text);

        FileExistsOption serverFileExistsOption = Morph.CSContracts.FileExistsOption.HaltProjectExecution;

        /// <summary>
        /// When encryptColumns is false the other three encryption fields are neither validated,
        /// saved nor read.
        /// </summary>
        bool encryptColumns = false;
        /// <summary>
        /// Only consulted when encryptColumns is true; when false, EncryptedColumnNames becomes
        /// required and is the only case in which the list is read, saved, scanned and documented.
        /// </summary>
        bool encryptAllColumns = true;
        StringCollection encryptedColumnNames = new StringCollection();
        string password = String.Empty;

        NameTextPairCollection customProperties = new NameTextPairCollection();

        public ExportDatasetAction() : base(1, 1) { }

        /// <summary>
        /// Outbound, the same kind that CollectPathDependencies attaches to the export file.
        /// </summary>
        public DependencyKind DependencyKind { get { return DependencyKind.Outbound; } }

        public DatasetImportExportMode Mode { get { return mode; } set { mode = value; } }

        public TypifiedPath FileName { get { return fileName; } set { fileName = value; } }
        public FileExistsOptionWithRename FileExistsOption { get { return fileExistsOption; } set { fileExistsOption = value; } }
        public DatasetAppendMode AppendMode { get { return appendMode; } set { appendMode = value; } }
        public DatasetExportMode ExportMode { get { return exportMode; } set { exportMode = value; } }

        public bool UseServerLink { get { return useServerLink; } set { useServerLink = value; } }
        public DataConnectorDefinition DataConnectorDefinition { get => sharedDataConnectorName; set => sharedDataConnectorName = value; }

        public TypifiedText ServerFilePath { get { return serverFilePath; } set { serverFilePath = value; } }
        public FileExistsOption ServerFileExistsOption { get { return serverFileExistsOption; } set { serverFileExistsOption = value; } }

        public bool EncryptColumns { get { return encryptColumns; } set { encryptColumns = value; } }
        public bool EncryptAllColumns { get { return encryptAllColumns; } set { encryptAllColumns = value; } }
        public StringCollection EncryptedColumnNames { get { return encryptedColumnNames; } set { encryptedColumnNames = value; } }
        public string Password { get { return password; } set { password = value; } }

        public NameTextPairCollection CustomProperties { get { return customProperties; } set { customProperties = value; } }

        /// <summary>
        /// Errors are appended to res rather than thrown, and checks of the inactive mode are
        /// skipped, so an invalid server path does not matter in Local mode.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    FileName.ValidateProperties(res, Res.ExportDatasetAction_ExportFileField, true, Project, Module.Parameters, FirstInput, true);
                    break;

                case DatasetImportExportMode.Server:

                    // With the shared link there is no connector definition to check.
                    if (!useServerLink)
                    {
                        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, Res.General_ServerConnectionField);
                    }

                    // The server path is required whether or not the link is used.
                    ServerFilePath.ValidateProperties(res, Res.ByServerFileAddress_ServerFilePathField, true, Module.Parameters, FirstInput);

                    break;
            }

            if (encryptColumns)
            {
                // A subset must name at least one column. For example, EncryptColumns=true,
                // EncryptAllColumns=false and an empty list add this error, plus a second one if
                // the password is also blank.
                if (!encryptAllColumns)
                {
                    if (CollectionUtil.IsListNullOrEmpty(encryptedColumnNames))
                        res.Add(Res.ExportDatasetAction_ExportDatasetActionUserMustSpecifyNamesOfColumnsThatNeedEncryption);
                }

                // The password is required for both whole-dataset and subset encryption.
                ValidationUtil.ValidateRequiredStringProperty(res, password, Res.EncryptDatasetAction_PasswordField);
            }

            // Custom properties are validated in every mode, even when the collection is empty.
            CustomProperties.ValidateProperties(res, Module.Parameters, FirstInput, Res.NameModuleParameterAction_NameField, Res.AssignModuleParameterFromDatabase_ParameterText);

        }

        /// <summary>
        /// Returns null whenever any property is invalid, and also for a Mode value other than
        /// Local or Server, so callers must accept null.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    switch (Mode)
                    {
                        case DatasetImportExportMode.Local:
                            return Res.ExportDatasetAction_Description1 + FileName.ToString(true, Res.FilePathField);

                        case DatasetImportExportMode.Server:
                            // The shared link is shown by fixed text, whereas a connector
                            // contributes its own Description.
                            string serverText = UseServerLink ? Res.ExportDatasetAction_DescriptionSharedServerConnection : this.DataConnectorDefinition.Description;
                            return Res.ExportDatasetAction_Description1 + ServerFilePath.ToString(string.Empty, Res.ByServerFileAddress_ServerFilePathField, false, string.Empty) + Res.ExportDatasetAction_Description3 + serverText;

                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike Description, this checks only the active mode's path, not the whole action. If
        /// that path is invalid, it returns a description flagged false with empty text.
        /// </summary>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                switch (Mode)
                {
                    case DatasetImportExportMode.Local:
                        if (FileName.ArePropertiesValid(true, Project, Module.Parameters, FirstInput))
                        {
                            return FileName.ToInputOutputDescription(Res.ExportDatasetAction_ExportAction);
                        }
                        break;

                    case DatasetImportExportMode.Server:
                        if (ServerFilePath.ArePropertiesValid(true, Module.Parameters, FirstInput))
                        {
                            string serverText = UseServerLink ? Res.ExportDatasetAction_SharedServerConnectionText : this.DataConnectorDefinition.Description;
                            string text = ServerFilePath.ToString(Res.ByServerFileAddress_InputOutputDescriptionSourceFilepathText, Res.ByServerFileAddress_ServerFilePathField, false, string.Empty) + Res.ExportDatasetAction_Description3 + serverText;
                            return new InputOutputDescription(Res.ExportDatasetAction_ExportAction, text, true);
                        }
                        break;
                }
                return new InputOutputDescription(Res.ExportDatasetAction_ExportAction, string.Empty, false);
            }
        }

        public override bool CausesSideEffects { get { return true; } }

        /// <summary>
        /// Server mode returns an empty array, so only a local export file is ever reported, as a
        /// single Outbound PathInfo.
        /// </summary>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            if (Mode != DatasetImportExportMode.Local)
            {
                return new PathInfo[] { };
            }

            return new[]
            {
                PathInfo.FromTypifiedPath(FileName, Project, parameters, FirstInput, false, DependencyKind.Outbound)
            };

        }

        /// <summary>
        /// Gathers column references into RefColumnNames from the active mode's path, the subset
        /// list and the custom properties.
        /// </summary>
        public override void CollectColumnNames()
        {
            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    FileName.CollectColumnNames(RefColumnNames);
                    break;

                case DatasetImportExportMode.Server:
                    ServerFilePath.CollectColumnNames(RefColumnNames);
                    break;
            }

            // The column list is skipped when all columns are encrypted, since it is then unused.
            if (encryptColumns && !EncryptAllColumns) CollectColumnNames(EncryptedColumnNames);

            CustomProperties.CollectColumnNames(RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    FileName.CollectParameterNames(RefParameterNames);
                    break;

                case DatasetImportExportMode.Server:
                    // Parameter names of the connector count only when that connector is actually
                    // used.
                    if (!UseServerLink)
                    {
                        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
                    }
                    ServerFilePath.CollectParameterNames(RefParameterNames);
                    break;
            }

            CustomProperties.CollectParameterNames(RefParameterNames);
        }


        #region Serialization

        /// <summary>
        /// Mode is read first because it decides which branch's attributes and elements are looked
        /// up. Fields of the other branch keep their current values, and missing attributes fall
        /// back to the same defaults as the field initializers.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            Mode = XmlUtil.GetXAttributeEnumValue(data, "mode", DatasetImportExportMode.Local);

            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    FileName.Read(data.Element("FileName"));
                    FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "FileExistsOption", FileExistsOptionWithRename.HaltProjectExecution);
                    break;

                case DatasetImportExportMode.Server:
                    UseServerLink = XmlUtil.GetXAttributeBoolValue(data, "UseServerLink", false);
                    if (!UseServerLink)
                    {
                        DataConnectorDefinition.Read(data.Element("ServerConnection"));
                    }
                    ServerFilePath.Read(data.Element("ServerFilePath"));
                    ServerFileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "ServerFileExistsOption", Morph.CSContracts.FileExistsOption.HaltProjectExecution);
                    break;
            }

            EncryptColumns = XmlUtil.GetXAttributeBoolValue(data, "EncryptColumns", false);
            if (encryptColumns)
            {
                // Save calls XmlUtil.lsd with the same two names, so both sides must be changed
                // together.
                Password = XmlUtil.lsd(data, "EncryptedDataPassword", "EncryptedPassword");
                // A missing attribute means all columns, matching the field default.
                EncryptAllColumns = XmlUtil.GetXAttributeBoolValue(data, "EncryptAllColumns", true);
                if (!EncryptAllColumns)
                {
                    EncryptedColumnNames.Read(data.Element("EncryptedColumnNames"));
                }
            }

            AppendMode = XmlUtil.GetXAttributeEnumValue(data, "AppendMode", DatasetAppendMode.Fail);
            ExportMode = XmlUtil.GetXAttributeEnumValue(data, "ExportMode", DatasetExportMode.CreateOrOverwrite);

            // Save omits this element when the collection is empty, so a missing element is
            // expected and leaves the collection unchanged.
            var customPropertiesElement = data.Element("CustomProperties");
            if (customPropertiesElement != null)
                CustomProperties.Read(customPropertiesElement);
        }

        /// <summary>
        /// Builds on the base element and mirrors ReadOverride: the same names, and the same
        /// conditions for the branch, connector, encryption and custom-property parts.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(XmlUtil.CreateAttribute("mode", Mode));

            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    res.Add(FileName.Save("FileName"));
                    res.Add(XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption));
                    break;

                case DatasetImportExportMode.Server:
                    res.Add(
                        XmlUtil.CreateAttribute("UseServerLink", UseServerLink),
                        ServerFilePath.Save("ServerFilePath"),
                        XmlUtil.CreateAttribute("ServerFileExistsOption", ServerFileExistsOption)
                    );

                    // Without this element a round trip through ReadOverride could not restore the
                    // connector, which is read only when the link is off.
                    if (!UseServerLink)
                    {
                        res.Add(DataConnectorDefinition.Save("ServerConnection"));
                    }

                    break;
            }

            res.Add(XmlUtil.CreateAttribute("EncryptColumns", EncryptColumns));
            if (encryptColumns)
            {
                // The password is written only when encryption is on, matching ReadOverride.
                XmlUtil.lsd(res, "EncryptedDataPassword", Password, "EncryptedPassword");
                res.Add(XmlUtil.CreateAttribute("EncryptAllColumns", EncryptAllColumns));
                if (!encryptAllColumns)
                {
                    res.Add(EncryptedColumnNames.Save("EncryptedColumnNames"));
                }
            }

            res.Add(XmlUtil.CreateAttribute("AppendMode", AppendMode));
            res.Add(XmlUtil.CreateAttribute("ExportMode", ExportMode));

            // Empty collections are left out; ReadOverride tolerates the absent element.
            if (!CollectionUtil.IsListNullOrEmpty(CustomProperties))
                res.Add(CustomProperties.Save("CustomProperties"));

            return res;
        }

        #endregion

        /// <summary>
        /// Copies every field, including the inactive mode's settings and an unused column list, so
        /// changing Mode on the copy keeps earlier settings. The path, connector, server path,
        /// column list and custom properties go through their own Clone methods.
        /// </summary>
        public override ActionBase Clone()
        {
            ExportDatasetAction res = base.Clone<ExportDatasetAction>();

            res.Mode = Mode;
            res.FileName = FileName.Clone();
            res.AppendMode = AppendMode;
            res.ExportMode = ExportMode;
            res.FileExistsOption = FileExistsOption;

            res.UseServerLink = UseServerLink;
            res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            res.ServerFilePath = ServerFilePath.Clone();
            res.ServerFileExistsOption = ServerFileExistsOption;

            res.EncryptColumns = EncryptColumns;
            res.Password = Password;
            res.EncryptAllColumns = encryptAllColumns;
            res.EncryptedColumnNames = EncryptedColumnNames.Clone();

            res.CustomProperties = CustomProperties.Clone();

            return res;
        }

        #region IActionWithDataConnector implementation

        DataConnectorDefinition IActionWithDataConnector.DataConnectorDefinition
        {
            // Callers see a connector only in Server mode with the link off; in every other case
            // they get null.
            get { return Mode != DatasetImportExportMode.Server || UseServerLink ? null : DataConnectorDefinition; }
        }

        /// <summary>
        /// Forces Server mode but leaves UseServerLink as it is, so with the link on the explicit
        /// getter still returns null after this call.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            Mode = DatasetImportExportMode.Server;
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        #endregion

        /// <summary>
        /// Appends to the step, in order: the target description, the file-exists option, any
        /// encryption details and a table of custom properties.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            switch (Mode)
            {
                case DatasetImportExportMode.Local:
                    step.Description.AddText(Res.ExportDatasetAction_Description4, null);
                    FileName.AddToDocumentation(step.Description, Res.ByServerFileAddress_ServerFilePathField);
                    step.Description.AddText(Res.General_Period, null);

                    // ToParagraph is invoked on a null Paragraph receiver, which works only for an
                    // extension method; the option value alone shapes the paragraph.
                    step.AddParagraph(((Paragraph)null).ToParagraph(FileExistsOption));

                    break;
                case DatasetImportExportMode.Server:
                    if (UseServerLink)
                    {
                        step.Description.AddText(Res.ExportDatasetAction_Description111, null);
                    }
                    else
                    {
                        // The connector writes its own sentence, closed with General_Period.
                        this.DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(step.Description, Project, sharedDataConnectors, Module.Parameters, Res.ExportDatasetAction_Message2, Res.General_Period);
                    }

                    step.Description.AddText(Res.ExportDatasetAction_Description112 + ServerFilePath.ToString(string.Empty, Res.ByServerFileAddress_ServerFilePathField, false, string.Empty) + Res.General_Period, null);
                    step.AddParagraph(((Paragraph)null).ToParagraph(ServerFileExistsOption));
                    break;
            }

            if (encryptColumns)
            {
                if (encryptAllColumns)
                {
                    step.AddParagraph(Res.ExportDatasetAction_Description113);
                }
                else
                {
                    step.AddParagraph(Res.ExportDatasetAction_Description114);
                    // The subset is shown as an unordered list of the configured column names.
                    step.Items.Add(new List(ListType.Unordered, this.EncryptedColumnNames.ToColumnNames()));
                }
            }

            if (!Util.CollectionUtil.IsListNullOrEmpty(CustomProperties))
            {
                step.AddParagraph(Res.ExportDatasetAction_Message1);
                // A two-column table: a header row, then one row per custom property with its name
                // and formatted text.
                Documentation.Table table = new Documentation.Table(2);
                table.AddRow(Res.NameModuleParameterAction_NameField, Res.AssignModuleParameterFromDatabase_ParameterText);
                foreach (var pair in CustomProperties)
                {
                    table.AddRow(pair.Name, pair.Text.ToString(Res.ByServerFileAddress_InputOutputDescriptionSourceFilepathText, Util.StringUtil.UppercaseFirst(Res.FilePathField)));
                }
                step.Items.Add(table);
            }
        }

    }
}
