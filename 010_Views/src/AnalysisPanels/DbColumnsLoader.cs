/*
 * Supplies database column metadata to its base processor through one reader dispatcher built from
 * a data connector. SetConnector replaces that dispatcher, HasDispatcher reports whether one
 * exists, ReadColumnsAsync forwards column reads to it, and CancelAllMetadataOperationsInProgress
 * stops its pending asynchronous work.
 */
namespace AnalysisPanels
{
    using Morph.CSContracts;
    using Morph.CSContracts.Database;
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.Database.Dispatchers;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Handles operations related to database columns metadata
    /// </summary>
    internal sealed class DbColumnsLoader : DbColumnsMetadataProcessorBase
    {
        #region Private members
        /// <summary>
        /// Null when no connector was given or when building the dispatcher threw; HasDispatcher
        /// and the cancel method check for this.
        /// </summary>
        IColumnsListReaderDispatcher genericReader;
        #endregion Private members

        #region Constructor
        public DbColumnsLoader()
        {
        }
        #endregion Constructor

        #region Protected functions
        protected override void SetConnector(DataConnectorBase dataConnector)
        {
            if (null == dataConnector)
            {
                this.genericReader = null;
                return;
            }

            // A failing dispatcher constructor is swallowed and leaves no reader, so HasDispatcher
            // returns false instead of the exception reaching the caller.
            try
            {
                this.genericReader = new MetadataReaderDispatcher(dataConnector);
            }
            catch (Exception)
            {
                this.genericReader = null;
            }
        }
        public override void CancelAllMetadataOperationsInProgress()
        {
            if (null != this.genericReader)
            {
                if (this.genericReader.IsAsyncOperationInProgress())
                    this.genericReader.CancelAll();
            }
        }
        protected override bool HasDispatcher()
        {
            return (null != this.genericReader);
        }
        /// <summary>
        /// The reader is used without a null check, so this depends on a dispatcher having been
        /// created.
        /// </summary>
        protected override async Task<List<DbColumn>> ReadColumnsAsync(DbTable dataTable)
        {
            return await this.genericReader.GetColumnsAsync(dataTable);
        }
        #endregion Protected functions
    }
}
