/*
 * Describes an upload of a local file to a folder on a server data connector. It holds the local
 * path, the server folder text and the policy for a file that already exists. Column and parameter
 * collection and validation hand off to the two path objects. Read and Save map the paths to child
 * elements under Tags.LocalFile and Tags.FinalFile and the policy to an attribute. Clone
 * deep-copies both paths onto a command bound to a new action, and the description and
 * documentation text are built from the same three values.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    public class MorphServerCommandUploadFile
        : MorphServerCommandBase
    {
        /// <summary>
        /// Each backing field starts as a fresh object, so the accessors and the delegating methods
        /// do not meet null unless a setter assigns it.
        /// </summary>
        TypifiedPath localFilePath = new TypifiedPath();
        /// <summary>
        /// Backs ServerFolderPath despite its name; it is saved and read under Tags.FinalFile.
        /// </summary>
        TypifiedText finalFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Initial policy for a new command only: Read replaces it and uses Overwrite when the
        /// attribute is missing, so a loaded command can differ from a new one.
        /// </summary>
        FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;


        public MorphServerCommandUploadFile(MorphServerCommandAction action) :
            base(action)
        {
        }

        public TypifiedPath LocalFilePath
        {
            get { return localFilePath; }
            set { localFilePath = value; }
        }

        public TypifiedText ServerFolderPath
        {
            get { return finalFilePath; }
            set { finalFilePath = value; }
        }

        public FileExistsOption FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, local path first and then
        /// server folder; CollectParameterNames below follows the same order.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            LocalFilePath.CollectColumnNames(refColumnNames);
            ServerFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            LocalFilePath.CollectParameterNames(refParameterNames);
            ServerFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// The local path is checked with the project, the parameters and the first input, while
        /// the server folder gets only the parameters and the first input; both report into the
        /// same res collection.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            LocalFilePath.ValidateProperties(res, Strings.LocalAndFinalAreEqual, true, Project, parameters,
                FirstInput, true);
            ServerFolderPath.ValidateProperties(res, Strings.PathProperty, false, parameters, FirstInput);
        }

        /// <summary>
        /// Joins the localized labels, the local path and the connector's Description, so
        /// dataConnectorDefinition must not be null; the server folder text itself is not part of
        /// this string.
        /// </summary>
        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return Strings.UploadFile + LocalFilePath.ToString(true) +
                   Strings.ToServerFolder +
                   dataConnectorDefinition.Description;
        }

        /// <summary>
        /// Element names must match the ones Save writes, or a saved command will not load back its
        /// paths.
        /// </summary>
        public override void Read(XElement data)
        {
            LocalFilePath.Read(data.Element(XName.Get(Tags.LocalFile)));
            ServerFolderPath.Read(data.Element(XName.Get(Tags.FinalFile)));
            FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, Tags.FileExistsOption, FileExistsOption.Overwrite);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                LocalFilePath.Save(Tags.LocalFile),
                ServerFolderPath.Save(Tags.FinalFile),
                XmlUtil.CreateAttribute(Tags.FileExistsOption, FileExistsOption));
        }

        /// <summary>
        /// The path objects are cloned so that editing the copy leaves this command unchanged; the
        /// enum is copied by value.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandUploadFile(action)
            {
                LocalFilePath = LocalFilePath.Clone(),
                ServerFolderPath = ServerFolderPath.Clone(),
                FileExistsOption = FileExistsOption
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            Paragraph para = new Paragraph(Strings.UploadFileDocumentation);
            LocalFilePath.AddToDocumentation(para, Strings.Empty, string.Empty);
            // A server folder with no value is documented as the server root folder; otherwise the
            // lead-in text is followed by the folder rendered as a path.
            if (!ServerFolderPath.HasValue)
            {
                para.AddText(Strings.ToServerRootFolder, null);
            }
            else
            {
                para.AddText(Strings.ToServerFolderDocumentation, null);
                ServerFolderPath.AddAsPathToDocumentation(para, Strings.Empty, string.Empty, false);
            }
            para.AddText(Strings.TerminatingDot, null);
            // The file-exists policy text is appended after the terminating dot, and only then is
            // the finished paragraph attached to the step.
            DocumentationUtil.AddFileExistsAction(para, FileExistsOption);
            step.AddParagraph(para);
        }
    }
}
