/*
 * Holds the settings of a Dropbox step that deletes one file: the remote file path and what to do
 * if the file is not found. Read and Save round-trip them through the "remote-file-path" element
 * and the "file-not-found-option" attribute. Clone copies both into a command bound to another
 * action. Validation, the description, the documentation and the column and parameter collectors
 * all work on the single path object.
 */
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
    /// <summary>
    /// command <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='CommandBase']" />
    /// <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='DropboxCommandDeleteFile']" />
    /// </summary>
    [ActionCapability(ActionCapability.DeleteFile)]
	[HelpTopic("dropboxcommand-deletefile")]
	public class DropboxCommandDeleteFile : DropboxCommandBase
	{
        #region public properties

        private TypifiedText _remoteFilePath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// A new command starts with HaltProjectExecution, while Read falls back to None when the
        /// attribute is missing, so a new command and one loaded without the attribute differ.
        /// </summary>
        private FileNotFoundOption _fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        #endregion

        #region Constructor

        public DropboxCommandDeleteFile(DropboxCommandAction action)
            : base(action)
        {
        }
        #endregion

        #region public properties

        public TypifiedText RemoteFilePath
        {
            get { return _remoteFilePath; }
            set { _remoteFilePath = value; }
        }
        /// <summary>
        /// supported types: None, Generate Warning, Generate Error, Halt Project Execution
        /// </summary>
        // ReSharper disable once ConvertToAutoProperty
        public FileNotFoundOption FileNotFoundOption
        {
            get { return _fileNotFoundOption; }
            set { _fileNotFoundOption = value; }
        }

        #endregion

		#region Methods

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFilePath.CollectColumnNames(refColumnNames);
        }
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFilePath.CollectParameterNames(refParameterNames);
        }
        
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is checked with the flag true against FirstInput, which is null when the
            // command has no action.
            RemoteFilePath.ValidateProperties(res, "remote file path", true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            return "Delete the file at " + RemoteFilePath.ToString("id", "b", false);
        }

        // This is the method to be called when loading the component
        public override void Read(XElement data)
        {
            // Null data leaves both properties unchanged, as the base class contract asks.
            if (data == null)
                return;
            // The element name must match the one written by Save.
            RemoteFilePath.Read(data.Element("remote-file-path"));
            // The next line will return the default value if the attribute is missing
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "file-not-found-option", FileNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            // The option is always written as an attribute, so a command that is saved and read
            // back keeps its value and does not fall back to None.
            return new XElement(name,
                                RemoteFilePath.Save("remote-file-path"),
                                XmlUtil.CreateAttribute("file-not-found-option", FileNotFoundOption));
        }

        /// <summary>
        /// Create a copy of this command instance
        /// </summary>
        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // The path is cloned and the enum is copied as a value, so the copy is independent of
            // this instance.
            return new DropboxCommandDeleteFile(action) {RemoteFilePath = RemoteFilePath.Clone(), FileNotFoundOption = FileNotFoundOption};
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The text is built in its own Paragraph and added to the step at the end, instead of
            // being written into step.Description.
            Paragraph para = new Paragraph("Delete the file at ");
            RemoteFilePath.AddAsPathToDocumentation(para, "b", string.Empty, encloseInQuotes: false);
            para.AddText(".");
            // DocumentationUtil appends the text for the chosen FileNotFoundOption after the given
            // lead-in, inside the same paragraph.
            DocumentationUtil.AddFileNotFoundAction(para, FileNotFoundOption, "If that file is not found, ", false);

            step.AddParagraph(para);
        }

		#endregion
	}
}
