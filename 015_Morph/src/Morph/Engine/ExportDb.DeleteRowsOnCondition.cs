using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.Engine
{
    internal static partial class ExportDb
    {
        /// <summary>
        /// Deletes rows that match the action's condition, then returns the input fields unchanged,
        /// since deleting rows does not change the schema.
        /// </summary>
        internal static Field[] onDeleteDbRows(EvaluationContext context, DeleteDbRowsAction action)
        {
            DbDataConnectorBase dataConnector = context.GetDataConnector<DbDataConnectorBase>((IActionWithDataConnector)action);
            DataReaderBase dataReader = DataAccessorsFactory.CreateReader(dataConnector);
            // The run's cancellation token and the model's parameters (for the condition) are passed
            // as the built driver takes them.
            DatabaseDeleteRowsOnConditionDriver conditionDriver = new DatabaseDeleteRowsOnConditionDriver(dataReader, context.CancellationToken);
            conditionDriver.RunDelete(action, context.Model.Parameters, (MetaDataset)((ActionBase)action).FirstInput);
            return ((MetaDataset)((ActionBase)action).FirstInput).Dataset.Fields;
        }
    }
}
