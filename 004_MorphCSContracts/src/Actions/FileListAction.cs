/*
 * Describes a step that lists files in one folder. Its settings are the folder path, the columns
 * to produce, and an optional recursive scan with a depth and an ignore-errors flag. Validation,
 * parameter and column collection, saving, reading and documentation all treat depth and
 * ignore-errors as relevant only when ScanSubfolders is on. Columns that are only filled later in
 * the pipeline are reported as a validation error but make Read throw.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Actions
{
	[DisplayName("List of files")]
	[HelpTopic("filelist")]
	[MiniHelp("Generate a list of files in a specified folder. Optionally, scan folders recursively.")]
	[ActionCategory("Create", "Generate")]
	[ActionCapabilityAttribute(ActionCapability.ListFiles)]
	[SystemAttribute(KnownSystem.LocalFileSystem)]
	public class FileListAction : ActionBase
	{
		private TypifiedPath folderPath;
		private FileColumnCollection columns;
		private bool scanSubfolders;
		/// <summary>
		/// Depth starts at one level. Scan errors are ignored by default.
		/// </summary>
		private TypifiedNumber scanDepth = new TypifiedNumber(1);
		private bool ignoreScanErrors = true;

		public FileListAction() :
			base(1, 1)
		{
			// A new action lists file names with full path unless other columns are chosen.
			FolderPath = new TypifiedPath(true);
			Columns = new FileColumnCollection { FileColumn.FileNameWithPath };
			IsEdited = true;
		}

		/// <summary>
		/// The given columns are used as passed. An empty array leaves the collection empty, which
		/// validation reports.
		/// </summary>
		public FileListAction(string folderPath, params FileColumn[] columns) :
			base(1, 1)
		{
			FolderPath = new TypifiedPath(folderPath, true);
			Columns = new FileColumnCollection(columns);
			IsEdited = true;
		}

		public TypifiedPath FolderPath
		{
			get => folderPath;
			set => folderPath = value;
		}

		public FileColumnCollection Columns
		{
			get => columns;
			set => columns = value;
		}

		public bool ScanSubfolders
		{
			get => scanSubfolders;
			set => scanSubfolders = value;
		}

		public TypifiedNumber ScanDepth
		{
			get => scanDepth;
			set => scanDepth = value;
		}

		public bool IgnoreScanErrors
		{
			get => ignoreScanErrors;
			set => ignoreScanErrors = value;
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// A depth from 1 to 1000 is accepted, and it is checked only when subfolders are
			// scanned.
			const int minRecursionDepth = 1;
			const int maxRecusionDepth = 1000;

			FolderPath.ValidateProperties(res, "Folder path", false, Project, Module.Parameters, FirstInput);
			if (CollectionUtil.IsListNullOrEmpty(Columns))
				res.Add("No file columns have been specified!");

			// These columns are only filled once the list reaches the next dataset, so they are
			// reported as errors here.
			if ((Columns.Contains(FileColumn.MimeType)) ||
				 (Columns.Contains(FileColumn.URL)) ||
				 (Columns.Contains(FileColumn.CreatedBy)))
				res.Add("Mime type, URL and Created by columns are just-in-time actions. They can be accessed by the dataset to which the File List action is being piped, but cannot be referenced in any references on this screen.");

			if (ScanSubfolders)
				ScanDepth.ValidateProperties(res, "Scan depth", true, Module.Parameters, FirstInput, minRecursionDepth, maxRecusionDepth);
		}

		public override string? Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					// Shows a hint while the folder is unset, even though validation has passed.
					if (FolderPath.HasValue == false)
						return "Folder name has not been set.";
					else
						return "File names from folder " + FolderPath.Value;
				}
				else
					return null;
			}
		}

		public override void CollectParameterNames()
		{
			FolderPath.CollectParameterNames(RefParameterNames);
			if (ScanSubfolders)
				ScanDepth.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			FolderPath.CollectColumnNames(RefColumnNames);
			// The generated file columns are also reported as column names.
			CollectColumnNames(Columns.Descriptions);
			if (ScanSubfolders)
				ScanDepth.CollectColumnNames(RefColumnNames);
		}

		public override void ReadOverride(XElement data)
		{
			FolderPath.Read(data.Element("folder-path"));
			Columns.Read(data.Element("columns"));

			// Unlike validation, which only adds an error, loading a definition that contains
			// these columns fails with an exception.
			if ((Columns.Contains(FileColumn.MimeType)) ||
				 (Columns.Contains(FileColumn.URL)) ||
				 (Columns.Contains(FileColumn.CreatedBy)))
				throw new Exception("Mime type, URL and Created by columns are just-in-time actions. They can be accessed by the dataset to which the File List action is being piped, but cannot be referenced in any references on this screen.");

			// Depth and ignore-errors are read only when scanning is on. Otherwise they keep their
			// current values, which on a new instance are the field defaults.
			ScanSubfolders = data.GetXAttributeBoolValue("scan-subfolders");
			if (ScanSubfolders)
			{
				ScanDepth.Read(data.Element("scan-depth"));
				IgnoreScanErrors = data.GetXAttributeBoolValue("ignore-scan-errors");
			}
		}

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);

			res.Add(FolderPath.Save("folder-path"),
						  Columns.Save("columns"),
						  XmlUtil.CreateAttribute("scan-subfolders", ScanSubfolders));

			// Mirrors Read, so these settings are not written when scanning is off.
			if (ScanSubfolders)
			{
				res.Add(ScanDepth.Save("scan-depth"));
				res.Add(XmlUtil.CreateAttribute("ignore-scan-errors", IgnoreScanErrors));
			}

			return res;
		}

		public override ActionBase Clone()
		{
			FileListAction act = base.Clone<FileListAction>();

			// Folder path, columns and depth are cloned, so the copy does not share them with this
			// action.
			act.FolderPath = FolderPath.Clone();
			act.Columns = Columns.Clone();
			act.ScanSubfolders = ScanSubfolders;
			act.ScanDepth = ScanDepth.Clone();
			act.IgnoreScanErrors = IgnoreScanErrors;

			return act;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			if (FolderPath.HasValue)
			{
				step.Description.AddText("File names from folder ");
				FolderPath.AddFolderToDocumentation(step.Description, "folder");
				step.Description.AddText(".");
			}
			else
				step.Description.AddText("Gets a file name to ");

			step.Items.Add(new Paragraph("The following columns will be generated:"));
			step.Items.Add(new List(ListType.Unordered, Columns.ToColumnNames()));
			if (ScanSubfolders)
			{
				// When depth is of type FirstValue, it comes from a column and that column is
				// named. Otherwise the fixed depth is stated as a number of levels.
				Paragraph para = new(ScanDepth.Type == TypifiedNumberType.FirstValue
									 ? "The folder will be scanned for files recursively. The depth of the recursion is controlled by the value found in column " +
									   ScanDepth.Value.ColumnName() + "."
									 : "The folder will be scanned for files recursively. The depth of the recursion is " + ScanDepth.ToQuantityString("level", "levels") + ".");

				if (IgnoreScanErrors)
					para.AddText(" Folder scan errors will be ignored.");

				step.AddParagraph(para);
			}
		}
	}
}
