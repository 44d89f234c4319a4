/*
 * Describes an S3 command that creates a named folder under a parent folder path in a bucket of a
 * data source. It also holds what to do if the folder already exists. The name and the parent path
 * are typified texts that may reference columns and parameters. Its XML adds the parent path, the
 * folder name and the exists option to the base element that holds the data source.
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
    [HelpTopic("amazoncommand-createfolder")]
    [ActionCapability(ActionCapability.CreateFolder)]
    public class AmazonCommandCreateFolder : AmazonS3CommandBase
    {
        
        public AmazonCommandCreateFolder(AmazonCommandAction action) : base(action)
        {
        }

        public TypifiedText ParentFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText FolderName { get; set; } = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new command starts with DoNothing, but Read passes Fail as the default when the saved
        /// element lacks the attribute.
        /// </summary>
        public FailDoNothingOption FolderExistsOption { get; set; } = FailDoNothingOption.DoNothing;

        /// <summary>
        /// Both texts may reference input columns; the base version adds none.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.ParentFolderPath.CollectColumnNames(refColumnNames);
            this.FolderName.CollectColumnNames(refColumnNames);
        }
        
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            base.CollectParameterNames(refParameterNames);

            this.ParentFolderPath.CollectParameterNames(refParameterNames);
            this.FolderName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            // Only the folder name is validated, as required; the parent path is not checked.
            this.FolderName.ValidateProperties(res, "folder name", isRequired: true, parameters, this.FirstInput);
        }

        public override string GetDescription()
        {
            return $"Create directory {this.FolderName.ToString(emptyText: string.Empty, firstValueText: string.Empty)}";
        }
       
        public override void Read(XElement data)
        {
            base.Read(data);
            // The parent path element is optional: when it is absent, ParentFolderPath keeps its
            // current value, which is Text-typed on a new command. The folder name is read without
            // this check.
            if (data.Element(XML_ELEK_COMMANDAMAZONCREATEFOLDER_PARENTFOLDERPATH) != null)
            {
                this.ParentFolderPath.Read(data.Element(XML_ELEK_COMMANDAMAZONCREATEFOLDER_PARENTFOLDERPATH));
            }
            this.FolderName.Read(data.Element(XML_ELEK_COMMANDAMAZONCREATEFOLDER_FOLDERNAME));
            this.FolderExistsOption = Util.XmlUtil.GetXAttributeEnumValue<FailDoNothingOption>(data, XML_ATTR_COMMANDAMAZONCREATEFOLDER_FOLDEREXISTSOPTION, FailDoNothingOption.Fail);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // The parent path is always written, so every saved element carries it.
            res.Add(this.ParentFolderPath.Save(XML_ELEK_COMMANDAMAZONCREATEFOLDER_PARENTFOLDERPATH));
            res.Add(this.FolderName.Save(XML_ELEK_COMMANDAMAZONCREATEFOLDER_FOLDERNAME));
            res.Add(Util.XmlUtil.CreateAttribute(XML_ATTR_COMMANDAMAZONCREATEFOLDER_FOLDEREXISTSOPTION, this.FolderExistsOption));
            return res;
        }

        public override AmazonCommandBase Clone(AmazonCommandAction action)
        {
            AmazonCommandCreateFolder command = new AmazonCommandCreateFolder(action);
            // Copies the data connector first, then clones each text so the copy is independent of
            // this command.
            this.CloneTo(command);
            command.ParentFolderPath = this.ParentFolderPath.Clone();
            command.FolderName = this.FolderName.Clone();
            command.FolderExistsOption = this.FolderExistsOption;
            return command;
        }

        public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
        {
            // Builds "Create directory <name> under the directory named <parent> in bucket named
            // <bucket> at S3 data source named <connector>.", then adds a paragraph from the
            // exists option's description.
            step.Description.AddText(@"Create directory ", null);
            this.FolderName.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" under the directory named ", null);
            this.ParentFolderPath.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" in bucket named ", null);
            this.Bucket.AddAsPathToDocumentation(step.Description);
            step.Description.AddText(@" at S3 data source named ", null);
            step.Description.AddFileName(this.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(@".", null);
            step.AddParagraph(@"Morph will " + this.FolderExistsOption.GetEnumDescription().ToLower() + @".");
        }
    }
}
