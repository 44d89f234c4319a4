/*
 * Defines a server command that runs a server task with a set of task parameters, and waits for
 * the task to finish or not depending on IsAsyncRun. The task and its parameters are separate
 * objects that read, save, validate and clone themselves. This class only connects them and stores
 * the async flag as an attribute that defaults to false. Column and parameter names come only from
 * the task parameters.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-runtask")]
    [ActionCapability(ActionCapability.RunTask)]
    public class MorphServerCommandRunTask : MorphServerCommandBase
    {
        /// <summary>
        /// False by default, so the generated documentation describes waiting for completion unless
        /// the flag is set.
        /// </summary>
        private bool isAsyncRun;
        private MorphServerTask task = new MorphServerTask();
        private MorphServerTaskParameterCollection taskParameters = new MorphServerTaskParameterCollection();

        public MorphServerCommandRunTask(MorphServerCommandAction action)
            : base(action)
        {
        }

        public MorphServerTask Task
        {
            get { return task; }
            set { task = value; }
        }

        public MorphServerTaskParameterCollection TaskParameters
        {
            get { return taskParameters; }
            set { taskParameters = value; }
        }

        public bool IsAsyncRun
        {
            get { return isAsyncRun; }
            set { isAsyncRun = value; }
        }

        /// <summary>
        /// Only the task parameters add column names; the task itself adds none here.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.TaskParameters.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TaskParameters.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// The parameters argument is not passed on, so the task and its parameters are checked
        /// against their own state only.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.Task.ValidateProperties(res);
            this.TaskParameters.ValidateProperties(res);
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "Run " + this.Task.ToDescriptionDocumentationString("the ") + " of " + dataConnectorDefinition.Description;
        }

        public override void Read(XElement data)
        {
            this.Task.Read(data.Element("task"));
            this.TaskParameters.Read(data.Element("task-parameters"));
            // A missing "async-run" attribute yields false, the same as the field's default.
            this.IsAsyncRun = XmlUtil.GetXAttributeBoolValue(data, "async-run", false);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.Task.Save("task"),
                this.TaskParameters.Save("task-parameters"),
                XmlUtil.CreateAttribute("async-run", this.IsAsyncRun));
        }

        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandRunTask(action)
            {
                Task = this.Task.Clone(),
                TaskParameters = this.TaskParameters.Clone(),
                IsAsyncRun = this.IsAsyncRun
            };
        }

        /// <summary>
        /// The wait clause is added only for a synchronous run. The parameter table is added only
        /// when the collection holds at least one entry.
        /// </summary>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            string actionSentence = "Run " + this.Task.ToDescriptionDocumentationString("the ") + " ";
            if (!IsAsyncRun)
            {
                actionSentence += " and wait for its completion";
            }
            step.AddParagraph(actionSentence);
            // IsListNullOrEmpty also covers a collection set to null through the property, so no
            // table is built in that case.
            if (!CollectionUtil.IsListNullOrEmpty(this.TaskParameters))
            {
                step.AddParagraph("To run the task, the parameters of the task has to be definied as follows:");
                // The table is created with 2 and filled with two-cell rows: a Name and Value
                // header, then one row per parameter.
                Documentation.Table taskParameterTable = new Documentation.Table(2);
                taskParameterTable.AddRow(new string[] { "Name", "Value" });
                foreach (MorphServerTaskParameter taskParameter in this.TaskParameters)
                {
                    // Each value is rendered through its own ToString with empty prefix and
                    // suffix, next to the parameter's name.
                    taskParameterTable.AddRow(new Documentation.Paragraph[] { new Documentation.Paragraph(taskParameter.Name),
                        new Documentation.Paragraph(taskParameter.Value.ToString(string.Empty, "", false, string.Empty))
                    });
                }
                step.Items.Add(taskParameterTable);
            }
        }
    }
}
