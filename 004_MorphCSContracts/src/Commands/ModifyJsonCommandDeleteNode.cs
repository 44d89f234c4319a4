/*
 * Defines the JSON modify command that removes the node at a given path, with an option choosing
 * whether a missing node is ignored or fails the import. Its two settings round-trip through the
 * JsonPath and IfNodeNotFound attributes, Clone copies both into a command for another action, and
 * only the path is validated. It holds no TypifiedText, so it keeps the base class's empty
 * parameter and column collection.
 */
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
    [HelpTopic(@"modifyjson-deletenode"), ActionCapability(ActionCapability.ModifyJson)]
    public class ModifyJsonCommandDeleteNode : ModifyJsonCommandBase
    {
        private string myJsonPath = string.Empty;
        private ModifyJsonNodeNotFoundOption myNodeNotFoundOption;

        public ModifyJsonCommandDeleteNode(ModifyJsonAction action) : base(action)
        {
        }

        public string JsonPath
        {
            get { return myJsonPath; }
            set { myJsonPath = value; }
        }

        public ModifyJsonNodeNotFoundOption NodeNotFoundOption
        {
            get { return myNodeNotFoundOption; }
            set { myNodeNotFoundOption = value; }
        }

        public override string GetDescription(string columnName)
        {
            return @"Delete a node: " + StringUtil.InDoubleQuotes(JsonPath);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is the only setting checked; the not-found option is an enum read with a
            // default and needs no check here.
            ValidationUtil.ValidateRequiredStringProperty(res, JsonPath, @"JsonPath");
        }

        public override void Read(XElement data)
        {
            JsonPath = data.GetXAttributeValue(@"JsonPath", true, false);
            // When IfNodeNotFound is absent the option falls back to Fail.
            NodeNotFoundOption = data.GetXAttributeEnumValue<ModifyJsonNodeNotFoundOption>(@"IfNodeNotFound", ModifyJsonNodeNotFoundOption.Fail);
        }

        public override XElement Save(string name)
        {
            // Writes under the same names Read looks for, keeping the two in step.
            return new XElement(name, XmlUtil.CreateAttribute("JsonPath", JsonPath), XmlUtil.CreateAttribute("IfNodeNotFound", NodeNotFoundOption));
        }

        public override ModifyJsonCommandBase Clone(ModifyJsonAction action)
        {
            return new ModifyJsonCommandDeleteNode(action)
             {
                 JsonPath = JsonPath,
                 NodeNotFoundOption = NodeNotFoundOption
             };
        }

        public override void GenerateDocumentation(Step step, string columnName)
        {
            step.Description.AddText($"Modify the value in columns {ContractsUtil.ColumnName(columnName)} by " +
                $"deleting node at path {StringUtil.InDoubleQuotes(JsonPath)}. If the node is not found, " + (NodeNotFoundOption == ModifyJsonNodeNotFoundOption.Ignore ? "it will be ignored." : "the import will fail."));
        }
    }
}
