/*
 * Describes a Dropbox action step that recursively downloads a remote folder into a local folder,
 * with an option for a local folder that already exists. Unlike the other Dropbox commands shown,
 * it first calls the base class when collecting parameter names and when validating, and then lets
 * both path objects add their own names and errors. Read and Save keep the two paths as child
 * elements and the option as an attribute. GenerateDocumentation treats a remote path of "/" as
 * the whole Dropbox folder and leaves the path text out of the sentence in that case.
 */
using System.Collections.Generic;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("dropboxcommand-downloadfolder")]
    [ActionCapability(ActionCapability.DownloadFolder)]
    public class DropboxCommandDownloadFolder : DropboxCommandBase
    {
        //members

        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        TypifiedPath localFolderPath = new TypifiedPath(true);
        /// <summary>
        /// With no initialiser this field starts at the enum's zero value, while Read falls back to
        /// Fail when the attribute is absent.
        /// </summary>
        DownloadFolderExistsOption downloadFolderExistsOption;

        //constructors

        public DropboxCommandDownloadFolder(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText RemoteFolderPath { get { return remoteFolderPath; } set { remoteFolderPath = value; } }

        public TypifiedPath LocalFolderPath { get { return localFolderPath; } set { localFolderPath = value; } }

        public DownloadFolderExistsOption DownloadFolderExistsOption { get { return downloadFolderExistsOption; } set { downloadFolderExistsOption = value; } }

        //public methods

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base class runs first, so whatever it collects comes before the two paths' names
            // in the list.
            base.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Base validation errors come first in the collection, followed by those for the
            // remote and then the local path.
            base.ValidateProperties(res, parameters);
            RemoteFolderPath.ValidateProperties(res, "Remote Folder Path", true, parameters, FirstInput);
            LocalFolderPath.ValidateProperties(res, "Local Folder Path", true, Project, parameters, FirstInput, false);
        }

        public override string GetDescription()
        {
            return "Recursively downloads the " + RemoteFolderPath.ToString("Parameter '", "'");
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
            LocalFolderPath.Read(data.Element("LocalFolderPath"));
            // A missing downloadFolderExistsOption attribute is read as Fail.
            DownloadFolderExistsOption = XmlUtil.GetXAttributeEnumValue<DownloadFolderExistsOption>(data, "downloadFolderExistsOption", DownloadFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            // The element is built step by step; the result has the same shape as one built in a
            // single constructor call.
            XElement result = new XElement(name);
            result.Add(RemoteFolderPath.Save("RemoteFolderPath"));
            result.Add(LocalFolderPath.Save("LocalFolderPath"));
            result.Add(XmlUtil.CreateAttribute("downloadFolderExistsOption", DownloadFolderExistsOption));
            return result;
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // Both paths are cloned so that the copy owns its own path objects; the enum is copied
            // as a value.
            return new DropboxCommandDownloadFolder(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                LocalFolderPath = LocalFolderPath.Clone(),
                DownloadFolderExistsOption = DownloadFolderExistsOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph p;
            // The remote path is turned into text and trimmed; for example " / " trims to "/",
            // which sets home, while "/Reports" does not. Unlike the list commands, an empty path
            // or "\" does not count as home here.
            bool home = RemoteFolderPath.ToString(string.Empty, "'", false, string.Empty).Trim() == "/";
            p = new Paragraph(
                (home ? "From your Dropbox folder download..." : "Recursively downloads the ")
            );

            // For the home folder the path is left out, because the opening words already name the
            // Dropbox folder.
            if (!home)
            {
                RemoteFolderPath.AddAsPathToDocumentation(p, "Parameter ", string.Empty);
            }

            // This text is added in both cases, whether or not home is set.
            p.AddText(" remote folder to ");
            LocalFolderPath.AddToDocumentation(p, "Parameter ", string.Empty);
            p.AddText(".");

            step.AddParagraph(p);
        }
    }
}
