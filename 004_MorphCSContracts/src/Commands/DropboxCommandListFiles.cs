/*
 * Describes a Dropbox action step that lists the files in a remote folder, optionally including
 * subfolders, and returns a chosen set of file columns. ValidateProperties requires at least one
 * column and rejects the ReadOnly and ModifiedBy columns, and Read refuses to load stored columns
 * that contain ReadOnly. CollectColumnNames reports the names the path refers to together with the
 * descriptions of the chosen output columns. GenerateDocumentation treats a root or empty path as
 * the whole Dropbox folder and then lists the column descriptions.
 */
using System.Collections.Generic;
using System.Linq;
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
    [HelpTopic("dropboxcommand-listfiles")]
    [ActionCapability(ActionCapability.ListFiles)]
    public class DropboxCommandListFiles : DropboxCommandBase
    {
        //members
        bool includeSubfolders;
        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new command starts with a single column, the file name with its path, so it passes the
        /// "at least one column" check.
        /// </summary>
        FileColumnCollection columns = new FileColumnCollection { FileColumn.FileNameWithPath };

        //constructors
        public DropboxCommandListFiles(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText RemoteFolderPath { get { return remoteFolderPath; } set { remoteFolderPath = value; } }

        public FileColumnCollection Columns { get { return columns; } set { columns = value; } }

        public bool IncludeSubfolders { get { return includeSubfolders; } set { includeSubfolders = value; } }


        //public methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Passes false here, because an empty path is allowed and is documented as the Dropbox
            // folder itself.
            RemoteFolderPath.ValidateProperties(res, "Remote Folder Path", false, parameters, FirstInput);
            if (!Columns.Any())
            {
                res.Add("File List Columns must consist of at least one item");
            }
            // Either column makes the command invalid here, and both cases add the same error
            // message.
            if (Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.ModifiedBy))
            {
                res.Add("ReadOnly and ModifiedBy are invalid column list  for the Dropbox List Files action");
            }
        }

        public override string GetDescription()
        {
            return "Lists the files in the " + RemoteFolderPath.ToString("Parameter '", "'");
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            // The column descriptions are the names of the output columns this step produces, so
            // they are added alongside any columns the path refers to.
            if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
            {
                refColumnNames.AddRange(Columns.Descriptions);
            }
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
            Columns.Read(data.Element("Columns"));
            // Loading stops with an exception when the stored columns contain ReadOnly, so such
            // XML cannot be read into this command at all.
            if (Columns.Contains(FileColumn.ReadOnly))
            {
                throw new System.Exception("ReadOnly and ModifiedBy are invalid column list  for the Dropbox List Files action");
            }
            IncludeSubfolders = XmlUtil.GetXAttributeBoolValue(data, "includeSubfolders", false);
        }

        public override XElement Save(string name)
        {
            // The path and columns become child elements and the subfolder flag an attribute;
            // these names must match those in Read.
            return new XElement(name, new object[]{
                RemoteFolderPath.Save("RemoteFolderPath"),
                Columns.Save("Columns"),
                XmlUtil.CreateAttribute("includeSubfolders", IncludeSubfolders)
            });
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // The path and the column collection are both cloned so that the copy can change its
            // columns without touching this command's collection.
            return new DropboxCommandListFiles(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                Columns = Columns.Clone(),
                IncludeSubfolders = IncludeSubfolders
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The trimmed path text decides the wording: "/", "\" or "" counts as the Dropbox
            // root, so "  /  " gives the generic sentence, while "/Invoices" names the folder.
            if (!RemoteFolderPath.ToString(string.Empty, "'", false, string.Empty).Trim().IsOneOf("/", "\\", string.Empty))
            {
                Paragraph p = step.AddParagraph("Lists the files in the ");
                RemoteFolderPath.AddAsFolderToDocumentation(p, "Parameter ");
                p.AddText(".");
            }
            else
            {
                step.AddParagraph("Lists the files in the Dropbox folder.");
            }
            // The column list is added after the folder sentence in every case, one list item for
            // each column description.
            step.Items.Add(new Paragraph("Each file in the folder will include the following columns:"));
            step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
        }

    }
}
