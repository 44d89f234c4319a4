/*
 * Defines the JSON modify command that inserts a named node with a value under the parent node
 * found at a JSON path. Its settings are the path, a name and a value held as TypifiedText, a flag
 * stored as the DateSerialization attribute, and what to do when the parent is missing. Read and
 * Save use the same attribute and element names, so a saved command loads back with the same
 * settings, and Clone copies each setting into a command for another action. Validation, parameter
 * and column collection all work through the path and both TypifiedText values.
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
    [HelpTopic(@"modifyjson-addnode"), ActionCapability(ActionCapability.ModifyJson)]
    public class ModifyJsonCommandAddNode : ModifyJsonCommandBase
    {
        private string myJsonPath = string.Empty;
        /// <summary>
        /// Name and value start out as Text-typed values, so a command built in code has usable
        /// name and value objects before Read or the setters run.
        /// </summary>
        private TypifiedText myNodeName = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText myNodeValue = new TypifiedText(TypifiedTextType.Text);
        private bool myInsertDates;
        private ModifyJsonNodeNotFoundOption myParentNodeNotFoundOption;

        public ModifyJsonCommandAddNode(ModifyJsonAction action) : base(action)
        {
        }

        public string JsonPath
        {
            get { return myJsonPath; }
            set { myJsonPath = value; }
        }

        public TypifiedText NodeName
        {
            get { return myNodeName; }
            set { myNodeName = value; }
        }

        public TypifiedText NodeValue
        {
            get { return myNodeValue; }
            set { myNodeValue = value; }
        }

        public bool InsertDates
        {
            get { return myInsertDates; }
            set { myInsertDates = value; }
        }

        public ModifyJsonNodeNotFoundOption ParentNodeNotFoundOption
        {
            get { return myParentNodeNotFoundOption; }
            set { myParentNodeNotFoundOption = value; }
        }

        public override string GetDescription(string columnName)
        {
            // Uses the same ToString arguments as GenerateDocumentation, so the short description
            // and the documentation render the node name the same way.
            return @"Add a new node: " + NodeName.ToString(@"""{0}""", @"named {0}", false, string.Empty);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path must be present; name and value are checked against the given parameters
            // and the first input dataset, under the labels NewName and NewValue.
            ValidationUtil.ValidateRequiredStringProperty(res, JsonPath, @"JsonPath");
            NodeName.ValidateProperties(res, @"NewName", true, parameters, FirstInput);
            NodeValue.ValidateProperties(res, @"NewValue", true, parameters, FirstInput);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            NodeName.CollectParameterNames(refParameterNames);
            NodeValue.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            NodeName.CollectColumnNames(refColumnNames);
            NodeValue.CollectColumnNames(refColumnNames);
        }

        public override void Read(XElement data)
        {
            JsonPath = data.GetXAttributeValue(@"JsonPath", true, false);
            NodeName.Read(data.Element(@"NodeName"));
            NodeValue.Read(data.Element(@"NodeValue"));
            // A missing DateSerialization attribute leaves the flag off, and a missing
            // IfParentNodeNotFound attribute means Fail.
            InsertDates = data.GetXAttributeBoolValue(@"DateSerialization", false);
            ParentNodeNotFoundOption = data.GetXAttributeEnumValue<ModifyJsonNodeNotFoundOption>(@"IfParentNodeNotFound", ModifyJsonNodeNotFoundOption.Fail);
        }

        public override XElement Save(string name)
        {
            // Attribute and element names here must match those read in Read; renaming one side
            // would make saved commands lose that setting on load.
            return new XElement(name,
                XmlUtil.CreateAttribute("JsonPath", JsonPath),
                NodeName.Save("NodeName"),
                NodeValue.Save("NodeValue"),
                XmlUtil.CreateAttribute("DateSerialization", InsertDates),
                XmlUtil.CreateAttribute("IfParentNodeNotFound", ParentNodeNotFoundOption));
        }

        public override ModifyJsonCommandBase Clone(ModifyJsonAction action)
        {
            // Name and value are passed through TypifiedText.Clone instead of sharing the
            // references held here.
            return new ModifyJsonCommandAddNode(action)
            {
                JsonPath = JsonPath,
                NodeName = NodeName.Clone(),
                NodeValue = NodeValue.Clone(),
                InsertDates = InsertDates,
                ParentNodeNotFoundOption = ParentNodeNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, string columnName)
        {
            step.Description.AddText($"Modify the value in columns {ContractsUtil.ColumnName(columnName)} by " +
                                 $"inserting into the parent node at path {StringUtil.InDoubleQuotes(JsonPath)} " +
                                 $"a node {NodeName.ToString(@"""{0}""", @"named {0}", false, string.Empty)} " +
                                 $"with the value {NodeValue.ToString(string.Empty, @"{0}", false, string.Empty)}. ");

            if (InsertDates)
                step.Description.AddText("The value of node is always serialized as a string representation. ");

            // Any option other than Ignore, including the default Fail, is documented as failing
            // the import.
            step.Description.AddText("If the parent node is not found, " + (ParentNodeNotFoundOption == ModifyJsonNodeNotFoundOption.Ignore ? "it will be ignored." : "the import will fail."));
        }
    }
}
