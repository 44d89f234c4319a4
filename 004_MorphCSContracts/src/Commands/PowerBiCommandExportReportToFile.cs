/*
 * Holds the settings of a command that exports a Power BI report to a file: report name and type,
 * workspace, filters, destination path, page choice, timeout, output formats and what to do when
 * the file already exists. Read loads these from an XML element and Save writes them back under
 * the same attribute and element keys, so the two must change together. Column-name,
 * parameter-name, validation and documentation work is handed to the child objects. The selected
 * page title only takes part in these when ExportAllPages is false. Clone copies every setting
 * onto a new command bound to another action.
 */
namespace Morph.CSContracts.Commands {
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;

    [HelpTopic("powerbicommand-exporttofile")]
    [ActionCapability(ActionCapability.ExportData)]
    public class PowerBiCommandExportReportToFile : PowerBiCommandBase {
        /// <summary>
        /// Used as the field's starting value and again as the fallback in Read when the timeout
        /// attribute is absent, so a command that was never saved and one loaded without the
        /// attribute both end up at 5.
        /// </summary>
        public const int DefaultExportTimeout = 5;

        private string reportName = string.Empty;
        private PowerBiReportType reportType = PowerBiReportType.PowerBiReport;
        private PowerBiWorkspaceDefinition workspaceDefinition = new PowerBiWorkspaceDefinition();
        private PowerBiFilterCollection filters = new PowerBiFilterCollection();
        private TypifiedPath fileName = new TypifiedPath();
        /// <summary>
        /// Built with the List text type, and only consulted when ExportAllPages is false.
        /// </summary>
        private TypifiedText selectedPageTitle = new TypifiedText(TypifiedTextType.List);
        private int exportTimeout = DefaultExportTimeout;
        /// <summary>
        /// These three enum fields start at their zero values until Read sets them; when an
        /// attribute is absent, Read falls back to Fail and Pdf.
        /// </summary>
        private FileExistsFailOption fileExistsOption;
        private PowerBiRenderedExportFileType renderedFileType;
        private PowerBiPaginatedExportFileType paginatedFileType;
        /// <summary>
        /// True by default, which leaves the page title out of collection and validation.
        /// </summary>
        private bool exportAllPages = true;

        public PowerBiCommandExportReportToFile(PowerBiCommandAction action)
            : base(action) { }

        public string ReportName {
            get { return this.reportName; }
            set { this.reportName = value; }
        }

        public PowerBiReportType ReportType {
            get { return this.reportType; }
            set { this.reportType = value; }
        }

        public PowerBiWorkspaceDefinition WorkspaceDefinition {
            get { return this.workspaceDefinition; }
            set { this.workspaceDefinition = value; }
        }

        public PowerBiFilterCollection Filters {
            get { return this.filters; }
            set { this.filters = value; }
        }

        public TypifiedPath FileName {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        public TypifiedText SelectedPageTitle {
            get { return this.selectedPageTitle; }
            set { this.selectedPageTitle = value; }
        }

        public int ExportTimeout {
            get { return this.exportTimeout; }
            set { this.exportTimeout = value; }
        }

        public FileExistsFailOption FileExistsOption {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        public PowerBiRenderedExportFileType RenderedFileType {
            get { return renderedFileType; }
            set { renderedFileType = value; }
        }

        public PowerBiPaginatedExportFileType PaginatedFileType {
            get { return paginatedFileType; }
            set { paginatedFileType = value; }
        }

        public bool ExportAllPages {
            get { return exportAllPages; }
            set { exportAllPages = value; }
        }

        /// <summary>
        /// ReportName is placed between two fixed fragments, so an empty name still gives a
        /// description made of just the fragments.
        /// </summary>
        public override string GetDescription() {
            return dw.alr(14741307) + ReportName + dw.alr(14741267);
        }

        /// <summary>
        /// Appends to the caller's list without removing duplicates. The workspace, file path and
        /// filters always contribute, while the page title contributes only when a single page is
        /// chosen.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames) {
            WorkspaceDefinition.CollectColumnNames(refColumnNames);
            FileName.CollectColumnNames(refColumnNames);
            this.Filters.CollectColumnNames(refColumnNames);
            if (!ExportAllPages) {
                SelectedPageTitle.CollectColumnNames(refColumnNames);
            }
        }

        /// <summary>
        /// Follows the same order and page-title rule as CollectColumnNames, so both lists reflect
        /// the same parts of the command.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames) {
            WorkspaceDefinition.CollectParameterNames(refParameterNames);
            FileName.CollectParameterNames(refParameterNames);
            this.Filters.CollectParameterNames(refParameterNames);
            if (!ExportAllPages) {
                SelectedPageTitle.CollectParameterNames(refParameterNames);
            }
        }

        /// <summary>
        /// Errors are added to res rather than thrown, so one call reports every problem found.
        /// When all pages are exported, a blank page title produces no error because its validation
        /// is skipped.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters) {
            WorkspaceDefinition.ValidateProperties(res, parameters, FirstInput);
            // ReportName is the only plain string checked here; every other part validates itself.
            ValidationUtil.ValidateRequiredStringProperty(res, ReportName, dw.alr(14741347), false);
            FileName.ValidateProperties(res, dw.alr(14746584), true, Action?.Project, parameters, Action?.FirstInput, true);
            this.Filters.ValidateProperties(res, parameters, Action?.FirstInput);
            if (!ExportAllPages) {
                SelectedPageTitle.ValidateProperties(res, dw.alr(14741374), true, parameters, Action?.FirstInput);
            }
        }

        /// <summary>
        /// Each attribute read falls back to the default passed alongside it, for example an absent
        /// timeout becomes 5. The page title is loaded even when all pages are exported, so its
        /// value survives a save and reload.
        /// </summary>
        public override void Read(XElement data) {
            ReportName = XmlUtil.GetXAttributeValue(data, dw.alr(14741330), true, false);
            SelectedPageTitle.Read(data.Element(dw.alr(14741411)));
            // An absent attribute yields true, matching the field's initial value.
            ExportAllPages = XmlUtil.GetXAttributeBoolValue(data, dw.alr(14741435), true);
            ReportType = XmlUtil.GetXAttributeEnumValue<PowerBiReportType>(data, dw.alr(14741392), PowerBiReportType.PaginatedReport);
            ExportTimeout = XmlUtil.GetXAttributeIntValue(data, dw.alr(14741473), DefaultExportTimeout);
            RenderedFileType = XmlUtil.GetXAttributeEnumValue<PowerBiRenderedExportFileType>(data, dw.alr(14741493), PowerBiRenderedExportFileType.Pdf);
            PaginatedFileType = XmlUtil.GetXAttributeEnumValue<PowerBiPaginatedExportFileType>(data, dw.alr(14741452), PowerBiPaginatedExportFileType.Pdf);
            WorkspaceDefinition.Read(data.Element(dw.alr(14756216)));
            FileName.Read(data.Element(dw.alr(14749163)));
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsFailOption>(data, dw.alr(14749178), FileExistsFailOption.Fail);
            // Child parts receive the result of data.Element, which is null when that element is
            // missing; how each child handles null is up to its own Read.
            this.Filters.Read(data.Element(dw.alr(14764431)));
        }

        /// <summary>
        /// Writes the page title whatever ExportAllPages says, mirroring Read. Renaming a key here
        /// without renaming it in Read would stop saved commands from reloading that value.
        /// </summary>
        public override XElement Save(string name) {
            return new XElement(name,
                WorkspaceDefinition.Save(dw.alr(14756216)),
                XmlUtil.CreateAttribute(dw.alr(14741330), ReportName),
                XmlUtil.CreateAttribute(dw.alr(14741435), ExportAllPages),
                SelectedPageTitle.Save(dw.alr(14741411)),
                XmlUtil.CreateAttribute(dw.alr(14741392), ReportType),
                XmlUtil.CreateAttribute(dw.alr(14741473), ExportTimeout),
                XmlUtil.CreateAttribute(dw.alr(14741493), RenderedFileType),
                XmlUtil.CreateAttribute(dw.alr(14741452), PaginatedFileType),
                FileName.Save(dw.alr(14749163)),
                XmlUtil.CreateAttribute(dw.alr(14749178), FileExistsOption),
                this.Filters.Save(dw.alr(14764431)));
        }

        /// <summary>
        /// The workspace definition, page title, file name and filters are given fresh copies through
        /// their Clone methods.
        /// </summary>
        public override PowerBiCommandBase Clone(PowerBiCommandAction action) {
            // Plain values and enums are assigned directly, while the four child objects get their
            // own copies. As a result, editing the clone's filters or path leaves the original
            // command untouched.
            return new PowerBiCommandExportReportToFile(action) {
                WorkspaceDefinition = WorkspaceDefinition.Clone(),
                ReportName = ReportName,
                ExportAllPages = ExportAllPages,
                SelectedPageTitle = SelectedPageTitle.Clone(),
                ReportType = ReportType,
                ExportTimeout = ExportTimeout,
                RenderedFileType = RenderedFileType,
                PaginatedFileType = PaginatedFileType,
                FileName = FileName.Clone(),
                FileExistsOption = this.FileExistsOption,
                Filters = this.Filters.Clone()
            };
        }

        /// <summary>
        /// Adds paragraphs in a fixed order: the report, the target file, the filters if there are
        /// any, and the workspace last.
        /// </summary>
        public override void GenerateDocumentation(Step step) {
            step.AddParagraph(dw.alr(14737444) + ReportName + dw.alr(14737408));
            step.AddParagraph(dw.alr(14737431) + this.FileName.ToString(false, dw.alr(14767654)) + dw.alr(14755905));
            // A null or empty filter collection skips both the heading paragraph and the filter
            // details, so no empty filter section appears.
            if (!CollectionUtil.IsListNullOrEmpty(Filters)) {
                step.AddParagraph(dw.alr(14737519));
                this.Filters.GenerateDocumentation(step);
            }
            WorkspaceDefinition.GenerateDocumentation(step);
        }
    }
}
