using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using System;

namespace Morph.CSContracts.Database
{
    /// <summary>
    /// Encapsulates a <see cref="SqlQueryModel"/> together with its associated <see cref="ParameterCollection"/>.
    /// Provides convenience methods for interacting with parameterized SQL queries.
    /// </summary>
    public class SqlQueryModelWrapper
    {
        private readonly SqlQueryModel _model;
        private readonly ParameterCollection _parameters;
        /// <summary>
        /// May be null; it is passed on as is when table names and row limits are resolved.
        /// </summary>
        private readonly MetaDataset _metaDataset;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryModelWrapper"/> class with the specified
        /// <see cref="SqlQueryModel"/>, <see cref="ParameterCollection"/> and <see cref="MetaDataset"/>.
        /// </summary>
        /// <param name="model">The SQL query model to wrap.</param>
        /// <param name="parameters">The parameter collection associated with the query model.</param>
        /// <param name="metaDataset">The meta dataset associated with the query model.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="model"/> or <paramref name="parameters"/> is <c>null</c>.</exception>
        public SqlQueryModelWrapper(SqlQueryModel model, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            _metaDataset = metaDataset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryModelWrapper"/> class with the specified
        /// <see cref="SqlQueryModel"/> and a new, empty <see cref="ParameterCollection"/>.
        /// </summary>
        /// <param name="model">The SQL query model to wrap.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="model"/> is <c>null</c>.</exception>
        public SqlQueryModelWrapper(SqlQueryModel model)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            // Each wrapper built this way gets its own empty collection.
            _parameters = new ParameterCollection();
            _metaDataset = null;
        }

        /// <summary>
        /// Gets the underlying <see cref="SqlQueryModel"/> instance.
        /// This property is read-only and cannot be modified directly.
        /// </summary>
        public SqlQueryModel Model => _model;

        /// <summary>
        /// Gets the <see cref="ParameterCollection"/> associated with this query model.
        /// This property is read-only and cannot be modified directly.
        /// </summary>
        public ParameterCollection Parameters => _parameters;

        /// <summary>
        /// Gets the <see cref="MetaDataset"/> associated with this query model.
        /// This property is read-only and cannot be modified directly.
        /// </summary>
        public MetaDataset MetaDataset => _metaDataset;

        /// <summary>
        /// Creates a new <see cref="SqlQueryModelWrapper"/> instance using the specified
        /// <see cref="SqlQueryModel"/>, while preserving the existing <see cref="ParameterCollection"/>
        /// and <see cref="MetaDataset"/>.
        /// </summary>
        /// <param name="model">The new <see cref="SqlQueryModel"/> to wrap. Cannot be <c>null</c>.</param>
        /// <returns>A new <see cref="SqlQueryModelWrapper"/> containing the provided model and existing parameters/metadata.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="model"/> is <c>null</c>.
        /// </exception>
        public SqlQueryModelWrapper WithSqlQueryModel(SqlQueryModel model)
        {
            // The ParameterCollection and MetaDataset references are shared, not copied, so
            // changes to the parameters show in both wrappers. A null model throws from the
            // constructor.
            return new SqlQueryModelWrapper(model, this.Parameters, this.MetaDataset);
        }

        /// <summary>
        /// Gets the <see cref="DbTable"/> corresponding to the SQL query model instance associated with this wrapper.
        /// </summary>
        /// <returns>A <see cref="DbTable"/> object representing the fully qualified table name defined in the query model.</returns>
        public DbTable GetFullTableName()
        {
            // The table name can depend on parameters, so it is resolved against this wrapper's
            // Parameters and MetaDataset.
            return Model.GetFullTableName(this.Parameters, this.MetaDataset);
        }

        /// <summary>
        /// Gets the maximum number of rows defined in the query model instance associated with this wrapper.
        /// </summary>
        /// <returns>
        /// The maximum number of rows to return, or <c>null</c> if the query is configured to select all rows.  
        /// If the parsed value is zero or cannot be parsed, <c>null</c> is returned.
        /// </returns>
        public string GetRowsLimit()
        {
            // SelectAllRows takes precedence over any Rows value.
            if (Model.SelectAllRows) {
                return null;
            }

            // setup row limit for "Top", "Limit" and "Offset" constructions
            var rowsLimitValue = Model.Rows.GetIntValue(this.Parameters, this.MetaDataset);

            // Zero means no limit: Rows resolving to 0 gives null, while 25 gives "25".
            if (!rowsLimitValue.HasValue || rowsLimitValue.Value == 0) {
                return null;
            }

            return rowsLimitValue.ToString();
        }
    }
}
