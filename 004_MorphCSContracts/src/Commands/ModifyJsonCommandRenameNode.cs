/*
 * Defines the JSON modify command that gives the node at a path a new name, where the new name is
 * a TypifiedText checked against parameters and input columns. Path, new name and not-found option
 * round-trip through the JsonPath attribute, a NewName element and the IfNodeNotFound attribute.
 * Clone copies all three into a command for another action. Parameter and column collection
 * delegate to the new name alone, since the path is a plain string.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Commands
{
    [HelpTopic(@"modifyjson-renamenode"), ActionCapability(ActionCapability.ModifyJson)]
    public class ModifyJsonCommandRenameNode : ModifyJsonCommandBase
    {
        private string myJsonPath = string.Empty;
        /// <summary>
        /// Starts as Text-typed, so a command built in code has a name value before Read or the
        /// setter runs.
        /// </summary>
        private TypifiedText myNewName = new TypifiedText(TypifiedTextType.Text);
        private ModifyJsonNodeNotFoundOption myNodeNotFoundOption;

        public ModifyJsonCommandRenameNode(ModifyJsonAction action) : base(action)
        {
        }

        public string JsonPath
        {
            get { return myJsonPath; }
            set { myJsonPath = value; }
        }

        public TypifiedText NewName
        {
            get { return myNewName; }
            set { myNewName = value; }
        }

        public ModifyJsonNodeNotFoundOption NodeNotFoundOption
        {
            get { return myNodeNotFoundOption; }
            set { myNodeNotFoundOption = value; }
        }

        public override string GetDescription(string columnName)
        {
            // Shares its ToString arguments with GenerateDocumentation, so both texts word the new
            // name the same way. Unlike the add-node command, it passes true and a "the value of
            // parameter {0}" template.
            return @"Rename a node: " + StringUtil.InDoubleQuotes(JsonPath) + " to " + NewName.ToString(@"""{0}""", @"{0}", true, "the value of parameter {0}");
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, JsonPath, @"JsonPath");
            // Validated under the label NewNodeName against the supplied parameters and the first
            // input dataset.
            NewName.ValidateProperties(res, @"NewNodeName", true, parameters, FirstInput);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            NewName.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            NewName.CollectColumnNames(refColumnNames);
        }

        public override void Read(XElement data)
        {
            JsonPath = data.GetXAttributeValue(@"JsonPath", true, false);
            NewName.Read(data.Element(@"NewName"));
            // Defaults to Fail when IfNodeNotFound is absent, as in the delete command.
            NodeNotFoundOption = data.GetXAttributeEnumValue<ModifyJsonNodeNotFoundOption>(@"IfNodeNotFound", ModifyJsonNodeNotFoundOption.Fail);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("JsonPath", JsonPath), NewName.Save("NewName"), XmlUtil.CreateAttribute("IfNodeNotFound", NodeNotFoundOption));
        }

        public override ModifyJsonCommandBase Clone(ModifyJsonAction action)
        {
            // The new name goes through TypifiedText.Clone instead of sharing the reference held
            // here.
            return new ModifyJsonCommandRenameNode(action)
            {
                JsonPath = JsonPath,
                NewName = NewName.Clone(),
                NodeNotFoundOption = NodeNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, string columnName)
        {
            step.Description.AddText($"Modify the value in columns {ContractsUtil.ColumnName(columnName)} by " +
                                 $"renaming node from path {StringUtil.InDoubleQuotes(JsonPath)} to {NewName.ToString(@"""{0}""", @"{0}", true, "the value of parameter {0}")}. If the node is not found, " + (NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Ignore ? "it will be ignored." : "the import will fail."));
        }
    }
}
