/*
 * Configures a step that updates or deletes rows in a SharePoint list, named by a typified title
 * and reached through a data connector. Two command objects are built up front, and the
 * CommandType setter chooses which one Command refers to. Validation, description, name
 * collection, saving and documentation all go through that active command. The enum is assigned
 * before the command configuration is read and after the command objects are cloned, so Command
 * refers to the instance's own object.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Update/Delete rows in SharePoint list")]
    [HelpTopic("sharepointlistcommand")]
    [MiniHelp("Change or delete rows in a SharePoint list.")]
    [ActionCategory("Workflow", "App/Cloud")]
    [UnavailableInFreeVersion]
    [UiOwner(CodeOwners.Eugene_Slobodianiuk)]
    [LogicOwner(CodeOwners.Eugene_Slobodianiuk)]
    public class SharePointListCommandAction : ActionBase, IActionWithDataConnector<SharePointDataConnector>, IActionWithCommands
    {
        /// <summary>
        /// Both commands are owned by this action and are replaced only by Clone. UpdateRows is
        /// selected after both commands exist, so Command is set when the constructor finishes.
        /// </summary>
        public SharePointListCommandAction()
            : base(1, 1)
        {
            this.CommandUpdateRows = new SharePointListCommandUpdateRows(this);
            this.CommandDeleteRows = new SharePointListCommandDeleteRows(this);
            this.CommandType = SharePointListCommandType.UpdateRows;
        }


        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this._dataConnectorDefinition; }
            set { this._dataConnectorDefinition = value; }
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Title of the target list as text, column or expression; it is always validated,
        /// collected, described and documented.
        /// </summary>
        private TypifiedText _listTitle = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText ListTitle
        {
            get { return this._listTitle; }
            set { this._listTitle = value; }
        }

        /// <summary>
        /// Normally set by the CommandType setter. Assigning it directly leaves CommandType, and
        /// therefore the description and documentation wording, out of step with it.
        /// </summary>
        private SharePointListCommandBase _command;
        /// <summary>
        /// The typified command.
        /// </summary>
        public SharePointListCommandBase Command
        {
            get { return this._command; }
            set { this._command = value; }
        }

        private SharePointListCommandUpdateRows _commandUpdateRows;
        /// <summary>
        /// The Update Rows command.
        /// </summary>
        public SharePointListCommandUpdateRows CommandUpdateRows
        {
            get { return this._commandUpdateRows; }
            private set { this._commandUpdateRows = value; }
        }

        private SharePointListCommandDeleteRows _commandDeleteRows;
        /// <summary>
        /// The Delete Rows command.
        /// </summary>
        public SharePointListCommandDeleteRows CommandDeleteRows
        {
            get { return this._commandDeleteRows; }
            private set { this._commandDeleteRows = value; }
        }

        private SharePointListCommandType CommandTypeField;
        /// <summary>
        /// The type of the command to perform.
        /// </summary>
        public SharePointListCommandType CommandType
        {
            get { return this.CommandTypeField; }
            // A value other than the two cases below stores the enum but leaves Command on the
            // previous command.
            set
            {
                this.CommandTypeField = value;
                switch (this.CommandTypeField)
                {
                    case SharePointListCommandType.UpdateRows:
                        {
                            this.Command = this.CommandUpdateRows;
                            break;
                        }
                    case SharePointListCommandType.DeleteRows:
                        {
                            this.Command = this.CommandDeleteRows;
                            break;
                        }
                }
            }
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // Constant: both row operations count as outbound, whichever command is active.
                return DependencyKind.Outbound;
            }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The connector, the list title and the active command report into one error
            // collection; the inactive command is not validated.
            this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connector");
            this.ListTitle.ValidateProperties(res, "Library", true, this.Module.Parameters, this.FirstInput);
            this.Command.ValidateProperties(res, this.Module.Parameters);
        }

        public override string Description
        {
            get
            {
                // Null while properties are invalid. Otherwise, with a title shown as T and a
                // connector described as C, the result reads 'Update rows in list from T, request
                // using C'. Any command other than UpdateRows is worded 'Delete rows'.
                if (this.ArePropertiesValid)
                {
                    var description = this.CommandType == SharePointListCommandType.UpdateRows ? "Update rows" : "Delete rows";
                    description += " in list from " + this.ListTitle.ToString("text", "other text");
                    description += ", request using " + this.DataConnectorDefinition.Description;
                    return description;
                }
                return null;
            }
        }

        /// <inheritdoc cref="ActionBase.CausesSideEffects" />
        public override bool CausesSideEffects
        {
            get
            {
                // Returns true regardless of IsSkipped or of which command is active.
                return true;
            }
        }

        public override void CollectParameterNames()
        {
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.ListTitle.CollectParameterNames(this.RefParameterNames);
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            this.ListTitle.CollectColumnNames(this.RefColumnNames);
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // CommandType is read before Command.Read, so the configuration lands in the selected
            // command; a missing attribute selects UpdateRows.
            this.DataConnectorDefinition.Read(data.Element(SharePointDataConnector.DataConnectorDefinitionName));
            this.ListTitle.Read(data.Element("ListTitle"));
            this.CommandType = XmlUtil.GetXAttributeEnumValue(data, "CommandType", SharePointListCommandType.UpdateRows);
            this.Command.Read(data.Element("CommandConfiguration"));
        }

        public override XElement Save(string name)
        {
            // Only the active command's configuration is saved; the inactive command's settings
            // are not written.
            var res = base.Save(name);
            res.Add(this.DataConnectorDefinition.Save(SharePointDataConnector.DataConnectorDefinitionName));
            res.Add(this.ListTitle.Save("ListTitle"));
            res.Add(XmlUtil.CreateAttribute("CommandType", this.CommandType));
            res.Add(this.Command.Save("CommandConfiguration"));
            return res;
        }

        public override ActionBase Clone()
        {
            var copy = this.Clone<SharePointListCommandAction>();
            copy.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            copy.ListTitle = this.ListTitle.Clone();
            copy.CommandUpdateRows = (SharePointListCommandUpdateRows)this.CommandUpdateRows.Clone(copy);
            copy.CommandDeleteRows = (SharePointListCommandDeleteRows)this.CommandDeleteRows.Clone(copy);
            // Assigned after both commands are cloned with the copy as owner, so the copy's
            // Command points at its own object.
            copy.CommandType = this.CommandType;
            return copy;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Here the action phrase, not a library name, is passed to the connector documentation
            // as its label, with an empty final argument.
            var libaryName = this.CommandType == SharePointListCommandType.UpdateRows ? "Update rows" : "Delete rows";
            libaryName += " in list from " + this.ListTitle.ToString("text", "other text");
            this.DataConnectorDefinition.GenerateDocumentation<SharePointDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, libaryName, string.Empty);
            this.Command.GenerateDocumentation(step, this.Project);
        }

        public void SetCommand(Type commandType)
        {
            this.CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Exact type match on the two command classes; anything else, including null, throws
        /// ArgumentException.
        /// </summary>
        public static SharePointListCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(SharePointListCommandUpdateRows))
            {
                return SharePointListCommandType.UpdateRows;
            }
            if (commandType == typeof(SharePointListCommandDeleteRows))
            {
                return SharePointListCommandType.DeleteRows;
            }
            throw new ArgumentException("Unknown command type");
        }
    }
}
