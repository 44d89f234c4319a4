/*
 * Sets up a workflow step that deletes rows from a database table chosen by a visual query
 * condition. All of its state is one Query object, which is validated, written as a child element,
 * cloned and scanned for parameter names. Both the summary text and the generated documentation
 * show the query's table name and data connector name. CausesSideEffects returns true.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;

namespace Morph.CSContracts.Entities.Transformations {
    [DisplayName("Delete database rows")]
    [Tags("Workflow")]
    [HelpTopic("deletedbrows")]
    [MiniHelp("Delete rows from a database table using a query condition.")]
    public class DeleteDbRowsTransformation : TransformationBase {
        #region Construction

        /// <summary>
        ///  Instantiates an empty transformation.
        /// </summary>
        public DeleteDbRowsTransformation()
            : base(1, 1) {
            // Query starts out non-null, so members that use it without a null check also work on
            // a freshly built instance.
            Query = new Query();
        }

        #endregion

        #region Properties

        public Query Query { get; set; }

        #endregion

        #region Public methods

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            // The method returns early for custom SQL, so only one error is reported, and the
            // condition check runs only for other query types.
            if (Query.QueryType == SqlQueryType.CustomSql) {
                res.AddError(new InvalidPropertyValueError(Constants.Query, "You cannot use custom SQL for Delete Rows transformation. Please change query type to Visual.", null));
                return;
            }

            if (!Query.IsConditionDefined)
                res.AddError(new InvalidPropertyValueError(Constants.Query, "Please define the query that specifies rows to delete.", null));
        }

        #endregion

        #region Base class overrides

        public override string Description {
            get {
                // While properties are invalid the description is null, not a partial sentence.
                if (ArePropertiesValid) {
                    return "Delete from " + Util.InDoubleQuotes(Query.Model.TableName) +
                        " table in the database defined by " + Util.InDoubleQuotes(Query.DataConnectorName) + ".";
                }

                return null;
            }
        }

        public override bool CausesSideEffects { get { return true; } }

        public override void CollectParameterNames() {
            // Adds every parameter name the query refers to into the inherited RefParameterNames.
            Query.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data) {
            // Reads the child element with the same name that Save writes, so a saved step loads
            // back with its query.
            Query.Read(data.Element(Constants.Query));
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            el.Add(Query.Save(Constants.Query));

            return el;
        }

        public override TransformationBase Clone() {
            // Only the query is copied here, through Query.Clone, so the clone gets its own query
            // object.
            var res = new DeleteDbRowsTransformation { Query = Query.Clone() };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            step.Description.AddText("Delete from ");
            step.Description.AddTableName(Query.Model.TableName, true);
            step.Description.AddText(" in database specified by ");
            step.Description.AddFileName(Query.DataConnectorName);
            // The shared-connector wording is added only when the query marks its connector as
            // shared.
            if (Query.IsDataConnectorShared) step.Description.AddText(" shared data connector");
            step.Description.AddText(".");
        }

        #endregion
    }
}
