/*
 * Configures an action that produces a list of the folders inside a given folder, with optional
 * recursive scanning. It holds the folder path, the output columns, whether to scan subfolders, a
 * scan depth and whether to ignore scan errors. It validates these settings, reports the
 * parameters and columns they reference, saves them to XML, clones them and writes them into
 * generated documentation. ScanDepth and IgnoreScanErrors count only while ScanSubfolders is on;
 * validation, name collection, reading and saving all skip them otherwise.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Generate list of folders
    /// </summary>
    [DisplayName("List of folders")]
    [HelpTopic("folderlist")]
    [MiniHelp("Generate a list of folders in a specified folder. Optionally, scan folders recursively.")]
    [ActionCategory("Create", "Generate")]
    [ActionCapabilityAttribute(ActionCapability.ListFolders)]
    [ActionCapabilityAttribute(ActionCapability.GenerateData)]
    [SystemAttribute(KnownSystem.LocalFileSystem)]
    public class FolderListAction : ActionBase
    {
        private TypifiedPath _folderPath;
        private bool _scanSubfolders;
        /// <summary>
        /// A new action starts with one output column, the folder name with path, so the column
        /// check in validation passes by default.
        /// </summary>
        private FolderColumnCollection _columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };
        /// <summary>
        /// The default depth of 1 is the lowest value that validation accepts.
        /// </summary>
        private TypifiedNumber _scanDepth = new TypifiedNumber { IntNumberValue = 1 };
        private bool _ignoreScanErrors = true;

        public FolderListAction()
            : base(1, 1)
        {
            FolderPath = new TypifiedPath(true);
            IsEdited = true;
        }

        public FolderListAction(string folderPath)
            : base(1, 1)
        {
            FolderPath = new TypifiedPath(folderPath, true);
            IsEdited = true;
        }

        public TypifiedPath FolderPath
        {
            get { return _folderPath; }
            set { _folderPath = value; }
        }

        public FolderColumnCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public bool ScanSubfolders
        {
            get { return _scanSubfolders; }
            set { _scanSubfolders = value; }
        }

        public TypifiedNumber ScanDepth
        {
            get { return _scanDepth; }
            set { _scanDepth = value; }
        }

        public bool IgnoreScanErrors
        {
            get { return _ignoreScanErrors; }
            set { _ignoreScanErrors = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            var minDepth = 1;
            var maxDepth = 1000;
            FolderPath.ValidateProperties(res, "", false, Project, Module.Parameters, FirstInput);
            // A null or empty column list is rejected, since at least one column must reach the
            // output.
            if (CollectionUtil.IsListNullOrEmpty(Columns))
            {
                res.Add("At least one column created by this action must be present on the output.");
            }
            // The depth is checked against the range 1 to 1000 only when subfolders are scanned; a
            // leftover depth on a non-recursive action is not reported.
            if (ScanSubfolders)
            {
                ScanDepth.ValidateProperties(res, "Scan depth", true, Module.Parameters, FirstInput, new decimal?(minDepth), new decimal?(maxDepth), new bool?(false));
            }
        }

        public override string Description
        {
            get
            {
                // This returns null for an invalid action, and a generic text for a valid one
                // whose folder path has no value.
                if (ArePropertiesValid)
                {
                    if (!FolderPath.HasValue)
                    {
                        return "List folders in a folder";
                    }
                    return "List folders in the folder " + FolderPath.Value;
                }
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            FolderPath.CollectParameterNames(RefParameterNames);
            // Parameters in ScanDepth are reported only while the depth is in use, which matches
            // validation and Save.
            if (ScanSubfolders)
            {
                ScanDepth.CollectParameterNames(RefParameterNames);
            }
        }

        public override void CollectColumnNames()
        {
            FolderPath.CollectColumnNames(RefColumnNames);
            CollectColumnNames(Columns.Descriptions);
            if (ScanSubfolders)
            {
                ScanDepth.CollectColumnNames(RefColumnNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            FolderPath.Read(data.Element("FolderPath"));
            Columns.Read(data.Element("Columns"));
            ScanSubfolders = XmlUtil.GetXAttributeBoolValue(data, "Scan", false);
            if (ScanSubfolders)
            {
                // The depth and the ignore-errors flag are read only when Scan is set, mirroring
                // Save. Otherwise they keep their current values, which for a new action are a
                // depth of 1 with errors ignored.
                ScanDepth.Read(data.Element("ScanDepth"));
                IgnoreScanErrors = XmlUtil.GetXAttributeBoolValue(data, "IgnoreScanErrors", false);
            }
        }

        public override XElement Save(string name)
        {
            var ret = base.Save(name);
            ret.Add(FolderPath.Save("FolderPath"),
               Columns.Save("Columns"),
               XmlUtil.CreateAttribute("Scan", ScanSubfolders));
            // Writing these only when scanning keeps the XML in step with ReadOverride, which
            // looks for them under the same condition.
            if (ScanSubfolders)
            {
                ret.Add(ScanDepth.Save("ScanDepth"));
                ret.Add(XmlUtil.CreateAttribute("IgnoreScanErrors", IgnoreScanErrors));
            }
            return ret;
        }

        public override ActionBase Clone()
        {
            // Each reference-type member is replaced with its own Clone, so editing the copy
            // leaves this action's path, columns and depth untouched.
            var ret = Clone<FolderListAction>();
            ret.FolderPath = FolderPath.Clone();
            ret.Columns = Columns.Clone();
            ret.ScanSubfolders = ScanSubfolders;
            ret.ScanDepth = ScanDepth.Clone();
            ret.IgnoreScanErrors = IgnoreScanErrors;
            return ret;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            if (FolderPath.HasValue)
            {
                step.Description.AddText("List folders in the folder ");
                FolderPath.AddFolderToDocumentation(step.Description, "bold");
                step.Description.AddText(".");
            }
            else
            {
                step.Description.AddText("List folders in the specified folder.");
            }
            step.Items.Add(new Paragraph("The following columns will be added to the dataset:"));
            step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
            if (ScanSubfolders)
            {
                // A FirstValue depth is described by naming a column; any other depth is turned
                // into a quantity phrase with singular and plural wording.
                var para = new Paragraph(ScanDepth.Type ==
                    TypifiedNumberType.FirstValue
                    ? "Scan subfolders recursively, even if subfolders have been added or changed after column " + ContractsUtil.ColumnName(ScanDepth.Value) + "."
                    : "Scan " + ScanDepth.ToQuantityString("subfolder level (depth)", "levels (depths)") + " of subfolders recursively.");

                // The ignore-errors note appears only inside the scanning branch, since the flag
                // is saved and read only when scanning is on.
                if (IgnoreScanErrors)
                {
                    para.AddText("If scan errors are encountered in certain folders (e.g., due to insufficient user access), then they are ignored, and only the intended folders are scanned.");
                }
                step.AddParagraph(para);
            }
        }
    }
}
