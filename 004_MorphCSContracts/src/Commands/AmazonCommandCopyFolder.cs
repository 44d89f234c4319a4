/*
 * Describes an S3 command that copies a source folder into a destination folder inside a bucket of
 * a data source. It also holds an option for what happens when the folder already exists. Both
 * paths are typified texts that may draw on columns and parameters, so they take part in column
 * and parameter collection. Persistence layers the source and destination child elements and the
 * option attribute on top of the base element that holds the data source.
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
    [HelpTopic("amazoncommand-copyfolder")]
    [ActionCapability(ActionCapability.CopyFolder)]
    public class AmazonCommandCopyFolder : AmazonS3CommandBase
    {
        
        public AmazonCommandCopyFolder(AmazonCommandAction action) : base(action)
        {
        }

        public TypifiedText FolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText DestinationPath { get; set; } = new TypifiedText(TypifiedTextType.Text);
        public CopyFolderExistsOption CopyFolderExistsOption { get; set; }

        /// <summary>
        /// Replaces the empty base version; both paths may reference input columns.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FolderPath.CollectColumnNames(refColumnNames);
            this.DestinationPath.CollectColumnNames(refColumnNames);
        }
        
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base call first adds the data connector's parameter names.
            base.CollectParameterNames(refParameterNames);

            this.FolderPath.CollectParameterNames(refParameterNames);
            this.DestinationPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            // Only the source path is validated, as optional, against the parameters and the first
            // input dataset.
            this.FolderPath.ValidateProperties(res, "source folder path", isRequired: false, parameters, this.FirstInput);
        }

        public override string GetDescription()
        {
            return $"Copy directory {this.FolderPath.ToString(emptyText: string.Empty, firstValueText: string.Empty)}";
        }
       
        public override void Read(XElement data)
        {
            base.Read(data);
            this.FolderPath.Read(data.Element(XML_ELEK_COMMANDAMAZONCOPYFOLDER_SOURCEFOLDER));
            this.DestinationPath.Read(data.Element(XML_ELEK_COMMANDAMAZONCOPYFOLDER_DESTINATIONFOLDER));
            // Fail is passed as the default option for this attribute.
            this.CopyFolderExistsOption = Util.XmlUtil.GetXAttributeEnumValue<CopyFolderExistsOption>(data, XML_ATTR_COMMANDFTPCOPYFOLDER_COPYFOLDEREXISTSOPTION, CopyFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            // Base builds the element with the data source child; the paths and the option are
            // appended to it.
            XElement res = base.Save(name);
            res.Add(this.FolderPath.Save(XML_ELEK_COMMANDAMAZONCOPYFOLDER_SOURCEFOLDER));
            res.Add(this.DestinationPath.Save(XML_ELEK_COMMANDAMAZONCOPYFOLDER_DESTINATIONFOLDER));
            res.Add(Util.XmlUtil.CreateAttribute(XML_ATTR_COMMANDFTPCOPYFOLDER_COPYFOLDEREXISTSOPTION, this.CopyFolderExistsOption));
            return res;
        }

        public override AmazonCommandBase Clone(AmazonCommandAction action)
        {
            AmazonCommandCopyFolder command = new AmazonCommandCopyFolder(action);
            // CloneTo copies the data connector, and the paths are cloned so the copy can be
            // edited independently.
            this.CloneTo(command);
            command.FolderPath = this.FolderPath.Clone();
            command.DestinationPath = this.DestinationPath.Clone();
            command.CopyFolderExistsOption = this.CopyFolderExistsOption;
            return command;
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // Builds one sentence of the form "Copy directory <source> under the directory named
            // <destination> in bucket named <bucket> at S3 data source named <name>."; a null
            // connector name is shown as empty.
            step.Description.AddText(@"Copy directory ", null);
            this.FolderPath.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" under the directory named ", null);
            this.DestinationPath.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" in bucket named ", null);
            this.Bucket.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" at S3 data source named ", null);
            step.Description.AddFileName(this.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(@".", null);
            // The option's enum description, lowercased, completes the paragraph after "Morph
            // will".
            step.AddParagraph(@"Morph will " + this.CopyFolderExistsOption.GetEnumDescription().ToLower() + @".");
        }
    }
}
