/*
 * Models a command that starts a server task, holding the task, its parameter collection and a
 * flag for non-blocking runs. Read and Save map these to a "Task" child element, a
 * "TaskParameters" child element and an "AsyncRun" attribute. Clone copies both parts through
 * their own Clone methods. Documentation adds an extra paragraph only for async runs.
 */
namespace Morph.CSContracts.Commands
{
    using System.Xml.Linq;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;

    public class MorphServerCommandTriggerTask : MorphServerCommandBase
    {
        private bool isAsyncRun;
        /// <summary>
        /// The task and parameter fields are still set by their initializers, because the chained
        /// constructor runs them.
        /// </summary>
        public MorphServerCommandTriggerTask() : this((MorphServerCommandTransformation)null) {}
        private MorphServerTask task = new MorphServerTask();
        private MorphServerTaskParameterCollection taskParameters = new MorphServerTaskParameterCollection();
        public MorphServerCommandTriggerTask(MorphServerCommandTransformation transformation) : base(transformation)
        {
        }

        public MorphServerTask Task
        {
            get
            {
                return task;
            }
            set
            {
                task = value;
            }
        }

        public MorphServerTaskParameterCollection TaskParameters
        {
            get
            {
                return taskParameters;
            }
            set
            {
                taskParameters = value;
            }
        }

        public bool IsAsyncRun
        {
            get
            {
                return isAsyncRun;
            }
            set
            {
                isAsyncRun = value;
            }
        }

        /// <summary>
        /// The project argument is not used here; task errors are added before parameter errors,
        /// into the same collection.
        /// </summary>
        public override void ValidateProperties(Project proj, ErrorCollection res)
        {
            Task.ValidateProperties(res);
            TaskParameters.ValidateProperties(res);
        }

        public override string GetDescription()
        {
            return "Runs task '" + Task.Name + "'.";
        }

        public override void Read(XElement data)
        {
            // Loads into the existing Task and TaskParameters objects rather than creating new
            // ones.
            Task.Read(data.Element("Task"));
            TaskParameters.Read(data.Element("TaskParameters"));
            // XML lacking the AsyncRun attribute loads as a blocking run.
            IsAsyncRun = XmlUtil.GetXAttributeBoolValue(data, "AsyncRun", false);
        }

        public override XElement Save(string name)
        {
            return new XElement(name, new object[]
                {Task.Save("Task"), TaskParameters.Save("TaskParameters"), new XAttribute("AsyncRun", IsAsyncRun)});
        }

        public override MorphServerCommandBase Clone()
        {
            // The copy is built with the parameterless constructor, so it carries no
            // transformation.
            return new MorphServerCommandTriggerTask
                       {Task = Task.Clone(), TaskParameters = TaskParameters.Clone(), IsAsyncRun = IsAsyncRun};
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Triggers task '" + Task.Name + "' to run immediately", null);
            if (IsAsyncRun)
            {
                step.AddParagraph("Morph will continue doing work while the task is run, in a non-blocking fashion.");
            }
        }
    }
}
