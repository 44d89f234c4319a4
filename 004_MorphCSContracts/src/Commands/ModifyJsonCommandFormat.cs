/*
 * Defines the JSON modify command that reformats the column value, either into a readable layout
 * or minified, as chosen by a single mode setting. The mode is the only state: it is stored in the
 * Mode attribute, copied by Clone, and used to pick the wording in both the description and the
 * documentation. No validation, parameter or column override is given, so the base no-ops apply.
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
    [HelpTopic(@"modifyjson-format"), ActionCapability(ActionCapability.ModifyJson)]
    public class ModifyJsonCommandFormat : ModifyJsonCommandBase
    {
        private ModifyJsonFormatMode myFormatMode;

        public ModifyJsonCommandFormat(ModifyJsonAction action) : base(action)
        {
        }

        public ModifyJsonFormatMode FormatMode
        {
            get { return myFormatMode; }
            set { myFormatMode = value; }
        }

        public override string GetDescription(string columnName)
        {
            // Any mode other than MakeReadable is described as minifying, here and in
            // GenerateDocumentation.
            return "Modify the value in the columns " + ContractsUtil.ColumnName(columnName) + " by " + (FormatMode == ModifyJsonFormatMode.MakeReadable ? "Make JSON readable" : "Minify JSON");
        }

        public override void Read(XElement data)
        {
            // A missing Mode attribute means MakeReadable.
            FormatMode = data.GetXAttributeEnumValue<ModifyJsonFormatMode>(@"Mode", ModifyJsonFormatMode.MakeReadable);
        }

        public override XElement Save(string name)
        {
            return new XElement(name, XmlUtil.CreateAttribute("Mode", FormatMode));
        }

        public override ModifyJsonCommandBase Clone(ModifyJsonAction action)
        {
            return new ModifyJsonCommandFormat(action) { FormatMode = FormatMode };
        }

        public override void GenerateDocumentation(Step step, string columnName)
        {
             step.Description.AddText($"Modify the value in the columns {ContractsUtil.ColumnName(columnName)} by " +
                $"{(FormatMode == ModifyJsonFormatMode.MakeReadable ? "making it readable by human beings." : "minifying it so it is effectively compressed.")}");
        }
    }
}
