/*
 * Models a command that downloads one Tableau workbook view as an image and saves it to a file. It
 * holds the project, workbook and view ids and names, the output path, a file-exists option,
 * filters, and the page orientation and size. Validation requires a view id and checks the path
 * and filters against the owning action's project and first input. Parameter and column names come
 * from the path and the filters. Read and Save use the same attribute and element names, and Clone
 * copies the path and filters through their own Clone methods.
 */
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

namespace Morph.CSContracts.Commands
{
    [ActionCapability(ActionCapability.DownloadWorkbookView)]
	[HelpTopic("tableaucommand-downloadworkbookview")]
	public class TableauCommandDownloadWorkbookView : TableauCommandBase
    {
        #region Private Properties

		/// <summary>
		/// Of the ids and names, only ViewId is validated. The names are used in the description
		/// and documentation, and the other ids are only persisted.
		/// </summary>
		private string projectId = string.Empty;
		private string projectName = string.Empty;
		private string workbookId = string.Empty;
		private string workbookName = string.Empty;
		private string viewId = string.Empty;
		private string viewName = string.Empty;
		private TypifiedPath fileName = new TypifiedPath();
		/// <summary>
		/// A new instance starts at HaltProjectExecution, but Read falls back to Overwrite when the
		/// attribute is missing.
		/// </summary>
		private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;
		private TableauFilterCollection filters = new TableauFilterCollection();
		/// <summary>
		/// Starts at the enum's default value; Read falls back to Portrait when the attribute is
		/// missing.
		/// </summary>
		private PageOrientation pageOrientation;
		/// <summary>
		/// A new instance uses Letter, but Read falls back to A3 when the attribute is missing.
		/// </summary>
		private PageSize pageSize = PageSize.Letter;

        #endregion

        #region Constructor

        public TableauCommandDownloadWorkbookView(TableauCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region Public Properties

        public string ProjectId
        {
            get { return projectId; }
            set { projectId = value; }
        }

        public string ProjectName
        {
            get { return projectName; }
            set { projectName = value; }
        }

        public string WorkbookId
        {
            get { return workbookId; }
            set { workbookId = value; }
        }

        public string WorkbookName
        {
            get { return workbookName; }
            set { workbookName = value; }
        }

        public string ViewId
        {
            get { return viewId; }
            set { viewId = value; }
        }

        public string ViewName
        {
            get { return viewName; }
            set { viewName = value; }
        }

        public TypifiedPath FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public FileExistsOptionWithRename FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        public TableauFilterCollection Filters
        {
            get { return filters; }
            set { filters = value; }
        }

        public PageOrientation PageOrientation
        {
            get { return pageOrientation; }
            set { pageOrientation = value; }
        }

        public PageSize PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        #endregion

        #region Methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.ViewId, Resource.ViewId, false);
            // The null-conditional accesses let validation run without an owning action; the
            // project and input are then passed as null.
            this.FileName.ValidateProperties(res, Resource.FileName, true, this.Action?.Project, parameters, this.Action?.FirstInput, true);
            // The action's first input is passed as the metadata that filter values are checked
            // against.
            this.Filters.ValidateProperties(res, parameters, this.Action?.FirstInput);
        }

        public override string GetDescription()
        {
            // Uses the view's name, not its id, so an unnamed view produces "image  and save it."
            return "Download workbook view image " + this.ViewName + @" and save it.";
        }

        /// <summary>
        /// Parameter names come from both the output path and every filter value.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FileName.CollectParameterNames(refParameterNames);
            this.Filters.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            FileName.CollectColumnNames(refColumnNames);
            this.Filters.CollectColumnNames(refColumnNames);
        }

        public override void Read(XElement data)
        {
            // Ids and names are attributes, while FileName and Filters are read from child
            // elements.
            ProjectId = data.GetXAttributeValue(Resource.ProjectId, true);
            ProjectName = data.GetXAttributeValue(Resource.ProjectName, true);
            WorkbookId = data.GetXAttributeValue(Resource.WorkbookId, true);
            WorkbookName = data.GetXAttributeValue(Resource.WorkbookName, true);
            ViewId = data.GetXAttributeValue(Resource.ViewId, true);
            ViewName = data.GetXAttributeValue(Resource.ViewName, true);
            FileName.Read(data.Element(Resource.FileName));
            this.FileExistsOption = data.GetXAttributeEnumValue<FileExistsOptionWithRename>(Resource.FileExistsOption, FileExistsOptionWithRename.Overwrite);
            this.Filters.Read(data.Element(Resource.Filters));
            this.PageOrientation = data.GetXAttributeEnumValue(Resource.PageOrientation, PageOrientation.Portrait);
            this.PageSize = data.GetXAttributeEnumValue(Resource.PageSize, PageSize.A3);
        }

        public override XElement Save(string name)
        {
            // Attribute and element names here must match those used in Read for a round trip.
            return new XElement(name,
            XmlUtil.CreateAttribute(Resource.ProjectId, ProjectId),
            XmlUtil.CreateAttribute(Resource.ProjectName, ProjectName),
            XmlUtil.CreateAttribute(Resource.WorkbookId, WorkbookId),
            XmlUtil.CreateAttribute(Resource.WorkbookName, WorkbookName),
            XmlUtil.CreateAttribute(Resource.ViewId, ViewId),
            XmlUtil.CreateAttribute(Resource.ViewName, ViewName),
            FileName.Save(Resource.FileName),
            XmlUtil.CreateAttribute(Resource.FileExistsOption, this.FileExistsOption),
            this.Filters.Save(Resource.Filters),
            XmlUtil.CreateAttribute(Resource.PageOrientation, this.PageOrientation),
            XmlUtil.CreateAttribute(Resource.PageSize, this.PageSize));
        }

        public override TableauCommandBase Clone(TableauCommandAction action)
        {
            // Strings and enums are copied directly; the path and filters are cloned so the copy
            // does not share them with the original.
            return new TableauCommandDownloadWorkbookView(action)
            {
                ProjectId = ProjectId,
                ProjectName = ProjectName,
                WorkbookId = WorkbookId,
                WorkbookName = WorkbookName,
                ViewId = ViewId,
                ViewName = ViewName,
                FileName = FileName.Clone(),
                FileExistsOption = this.FileExistsOption,
                Filters = this.Filters.Clone(),
                PageOrientation = this.PageOrientation,
                PageSize = this.PageSize
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // With project Sales, workbook Q1 and view Summary, the text reads "Sales/Q1/Summary".
            step.AddParagraph($"The Tableau view named {this.ProjectName}/{this.WorkbookName}/{this.ViewName} is downloaded and then written to an image file.");

			// The file-exists option is added to the same paragraph that names the file.
			step.AddParagraph("When the image is saved, the file will be " + this.FileName.ToString(false, "; ") + ".").AddFileExistsOption(this.FileExistsOption);

            // The filter heading and table are left out when there are no filters.
            if (!this.Filters.IsListNullOrEmpty())
            {
                step.AddParagraph("The following filters are applied to the view:");   
                this.Filters.GenerateDocumentation(step);
            }

            // Enum descriptions give readable text instead of member names.
            step.AddParagraph($"The image is scaled to {this.PageOrientation.GetEnumDescription()} on paper of size {this.PageSize.GetEnumDescription()}.");
        }

        #endregion
    }
}
