/*
 * Models a SQL command that lists a database's tables, optionally limited to one schema. A single
 * flag, UseSchema, decides whether the Schema string is checked by validation, written to XML and
 * named in the documentation. The description is built from the data connector's Description, not
 * from this command's settings. Cloning copies both values into a command bound to a new action.
 */
using System.Collections.Generic;
using System.Linq;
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
    [ActionCapability(ActionCapability.ListDatabaseTables)]
	[HelpTopic("sqlcommand-listtables")]
	public class SqlCommandListTables : SqlCommandBase
    {
        #region Private Members

        /// <summary>
        /// When false, the schema text is ignored by validation, Save and the documentation.
        /// </summary>
        private bool useSchema;
        /// <summary>
        /// Starts empty, so a new command with UseSchema turned on fails the required-string check
        /// until a schema is set.
        /// </summary>
        private string schema = string.Empty;

        #endregion

        #region Constructor

        public SqlCommandListTables(SqlCommandAction action)
            : base(action)
        {
            
        }

        #endregion

        #region Public Properties

        public bool UseSchema
        {
            get { return useSchema; }
            set { useSchema = value; }
        }

        public string Schema
        {
            get { return schema; }
            set { schema = value; }
        }

        #endregion

        #region Methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The schema is required only when the flag is set; otherwise no errors are added.
            if (UseSchema)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, this.Schema, Resource.Schema, false);
            }
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // dataConnectorDefinition must not be null, since its Description is read directly.
            return "List the tables in " + dataConnectorDefinition.Description;
        }

        public override void Read(XElement data)
        {
            // Schema is read whether or not UseSchema is set, even though Save writes it only when
            // the flag is on.
            this.UseSchema = data.GetXAttributeBoolValue(Resource.UseSchema);
            this.Schema = data.GetXAttributeValue(Resource.Schema, true);
        }

        public override XElement Save(string name)
        {
            var element = new XElement(name, XmlUtil.CreateAttribute(Resource.UseSchema, this.UseSchema));

            // With UseSchema false the schema text is not saved, so it does not survive a save and
            // read round trip.
            if (this.UseSchema)
            {
                element.Add(XmlUtil.CreateAttribute(Resource.Schema, this.Schema));
            }

            return element;
        }

        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            return new SqlCommandListTables(action)
                {
                    UseSchema = this.UseSchema,
                    Schema = this.Schema
                };
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The trailing space is kept for the schema branch and trimmed away in the else
            // branch.
            string msg =
                  "A list of all tables is fetched from the database ";
            
            // Without a schema the sentence ends after the word "database".
            if (this.UseSchema)
            {
                // For schema dbo this gives "...from the database using the database schema
                // "dbo"."
                msg += "using the database schema " + StringUtil.InDoubleQuotes(this.Schema) + ".";
            }
            else
            {
                msg = msg.TrimEnd() + ".";
            }

            // Appended after the closing period in both branches, hence the leading space.
            msg += @" The table names are written to a text file.";

            step.Items.Add(new Paragraph(msg));

            // These bullets describe the output file, so they must match what the runtime writes.
            step.Items.Add(new List(ListType.Unordered, new[]
                                                            {
                                                                "Only the table names will be saved to the text file.",
                                                                @"A header line named ""TableName"" will be written to the text file."
                                                            }));
        }

        #endregion
    }
}
