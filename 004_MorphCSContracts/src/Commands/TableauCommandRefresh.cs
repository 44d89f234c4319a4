/*
 * Models a command that starts a Tableau refresh task. All of its state is one TableauTask.
 * Validation, XML read/save and cloning are handed to that task, and the task's name appears in
 * both the description and the documentation. The parameters passed to validation are not used.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    [ActionCapability(ActionCapability.RefreshExtract)]
	[HelpTopic("tableaucommand-refresh")]
	public class TableauCommandRefresh : TableauCommandBase
    {
        #region Private Members

        /// <summary>
        /// Starts as a fresh task so a new command never holds a null Task.
        /// </summary>
        private TableauTask task = new TableauTask();

        #endregion

        #region Constructor

        public TableauCommandRefresh(TableauCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region Public Properties

        public TableauTask Task
        {
            get { return task; }
            set { task = value; }
        }
        #endregion

        #region Methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Only the task is checked; the parameter collection argument is not consulted.
            this.Task.ValidateProperties(res);
        }

        public override string GetDescription()
        {
            // For a task named Nightly this returns: Start Tableau refresh task "Nightly"
            return @"Start Tableau refresh task """ + Task.Name + @"""";
        }

        public override void Read(XElement data)
        {
            // Reads the child element under the same Resource.Task name that Save writes.
            Task.Read(data.Element(Resource.Task));
        }

        public override XElement Save(string name)
        {
            return new XElement(name, Task.Save(Resource.Task));
        }

        public override TableauCommandBase Clone(TableauCommandAction action)
        {
            // The copy gets a cloned task, not a shared reference.
            return new TableauCommandRefresh(action)
                {
                    Task = this.Task.Clone()
                };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph(@"Start Tableau refresh task """ + Task.Name + @"""");
        }

        #endregion
    }
}
