/*
 * Plain data holder for one export: the source dataset, the target Power BI dataset and table
 * names, the columns to send and two flags. There is no validation or logic, and every property
 * reads or writes its backing field directly.
 */
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi.Model
{
    public sealed class ExportDatasetCommandRequest
    {
        private Dataset _dataset;
        private string _powerBiDatasetName;
        private string _powerBiTableName;
        /// <summary>
        /// Starts as an empty list, so Columns is never null unless a caller assigns null.
        /// </summary>
        private List<PowerBiColumn> _columns = new List<PowerBiColumn>();
        private bool _collectResults;
        /// <summary>
        /// Defaults to true, whereas CollectResults starts false.
        /// </summary>
        private bool _updateTableSchema = true;

        public Dataset Dataset
        {
            get { return _dataset; } set { _dataset = value; }
        }
        public string PowerBiDatasetName
        {
            get { return _powerBiDatasetName; } set { _powerBiDatasetName = value; }
        }
        public string PowerBiTableName
        {
            get { return _powerBiTableName; } set { _powerBiTableName = value; }
        }
        public List<PowerBiColumn> Columns
        {
            get { return _columns; } set { _columns = value; }
        }
        public bool CollectResults
        {
            get { return _collectResults; } set { _collectResults = value; }
        }
        public bool UpdateTableSchema
        {
            get { return _updateTableSchema; } set { _updateTableSchema = value; }
        }
    }
}
