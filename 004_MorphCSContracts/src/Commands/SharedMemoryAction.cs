using System;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Works with the shared memory (key/value pairs kept between runs): remembers, recalls, increments or forgets a
    /// value, or lists keys, through one command per SharedMemoryCommandType. The step keeps one instance per command
    /// type, so settings made under one type survive switching to another and back; CommandType picks Command.
    /// Recall and list add columns to the input, so the step takes one input and gives one output.
    /// </summary>
    [DisplayName("Shared memory"), HelpTopic("sharedmemory")]
    public class SharedMemoryAction : ActionBase, IActionWithCommands
    {
        private SharedMemoryCommandType _commandType;

        public SharedMemoryAction()
            : base(1, 1)
        {
            // The command objects must exist before CommandType is assigned: its setter picks one of them.
            CommandRemember = new SharedMemoryCommandRemember(this);
            CommandRecall = new SharedMemoryCommandRecall(this);
            CommandRecallList = new SharedMemoryCommandRecallList(this);
            CommandIncrement = new SharedMemoryCommandIncrement(this);
            CommandForget = new SharedMemoryCommandForget(this);
            CommandList = new SharedMemoryCommandList(this);

            CommandType = SharedMemoryCommandType.Remember;
            IsEdited = true;
        }

        public SharedMemoryCommandBase Command { get; set; }

        public SharedMemoryCommandRemember CommandRemember { get; private set; }

        public SharedMemoryCommandRecall CommandRecall { get; private set; }

        public SharedMemoryCommandRecallList CommandRecallList { get; private set; }

        public SharedMemoryCommandIncrement CommandIncrement { get; private set; }

        public SharedMemoryCommandForget CommandForget { get; private set; }

        public SharedMemoryCommandList CommandList { get; private set; }

        public SharedMemoryCommandType CommandType
        {
            get { return _commandType; }
            set
            {
                _commandType = value;
                switch (_commandType)
                {
                    case SharedMemoryCommandType.Remember: Command = CommandRemember; break;
                    case SharedMemoryCommandType.Recall: Command = CommandRecall; break;
                    case SharedMemoryCommandType.RecallList: Command = CommandRecallList; break;
                    case SharedMemoryCommandType.Increment: Command = CommandIncrement; break;
                    case SharedMemoryCommandType.Forget: Command = CommandForget; break;
                    case SharedMemoryCommandType.List: Command = CommandList; break;
                }
            }
        }

        public DependencyKind DependencyKind => DependencyKind.Command;

        /// <summary>
        /// Remembering, incrementing and forgetting change the shared memory; recalling and listing only read it.
        /// </summary>
        public override bool CausesSideEffects =>
            CommandType == SharedMemoryCommandType.Remember
            || CommandType == SharedMemoryCommandType.Increment
            || CommandType == SharedMemoryCommandType.Forget;

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            Command.ValidateProperties(res, Module.Parameters);
        }

        public override string Description => ArePropertiesValid ? Command.GetDescription() : null;

        public override void CollectParameterNames()
        {
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // The type is read first, so that the "Command" element loads into the instance of the stored type.
            CommandType = XmlUtil.GetXAttributeEnumValue(data, "Type", SharedMemoryCommandType.Remember);
            Command.Read(data.Element("Command"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(XmlUtil.CreateAttribute("Type", CommandType));
            // Only the active command is written.
            res.Add(Command.Save("Command"));
            return res;
        }

        public override ActionBase Clone()
        {
            var action = base.Clone<SharedMemoryAction>();
            action.CommandRemember = (SharedMemoryCommandRemember)CommandRemember.Clone(action);
            action.CommandRecall = (SharedMemoryCommandRecall)CommandRecall.Clone(action);
            action.CommandRecallList = (SharedMemoryCommandRecallList)CommandRecallList.Clone(action);
            action.CommandIncrement = (SharedMemoryCommandIncrement)CommandIncrement.Clone(action);
            action.CommandForget = (SharedMemoryCommandForget)CommandForget.Clone(action);
            action.CommandList = (SharedMemoryCommandList)CommandList.Clone(action);
            // Set after the commands are replaced, so the clone's Command is its own instance.
            action.CommandType = CommandType;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            Command.GenerateDocumentation(step);
        }

        public void SetCommand(Type commandType)
        {
            CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Exact type match; any other class throws ArgumentException.
        /// </summary>
        public static SharedMemoryCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(SharedMemoryCommandRemember)) return SharedMemoryCommandType.Remember;
            if (commandType == typeof(SharedMemoryCommandRecall)) return SharedMemoryCommandType.Recall;
            if (commandType == typeof(SharedMemoryCommandRecallList)) return SharedMemoryCommandType.RecallList;
            if (commandType == typeof(SharedMemoryCommandIncrement)) return SharedMemoryCommandType.Increment;
            if (commandType == typeof(SharedMemoryCommandForget)) return SharedMemoryCommandType.Forget;
            if (commandType == typeof(SharedMemoryCommandList)) return SharedMemoryCommandType.List;

            throw new ArgumentException("Unexpected class.");
        }
    }
}
