using Morph.CSContracts.Database;
using System;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Holds the process-wide data types map; the SQL dialect and data reader factory members stand
    /// in the other piece of this class (005 Morph/CSContracts/DataConnectors/DataAccessorsFactory.cs; the
    /// first commit's version of them, out, in DataAccessorsFactory.Accessors.cs).
    /// </summary>
    public static partial class DataAccessorsFactory
    {
        #region DataTypesMap
        private static bool _dataTypesMapStored = false;
        public static bool IsDataTypesMapStored => _dataTypesMapStored;
        private static void SetDataTypesMapStored(bool value) { _dataTypesMapStored = value; }
        private static DataTypesMap _dataTypesMap;

        /// <summary>
        /// Write-once: a second call throws even if the first stored null, so null is a valid
        /// stored value.
        /// </summary>
        public static void StoreDataTypesMap(DataTypesMap dataTypesMap = null)
        {
            if (IsDataTypesMapStored) { throw new Exception("Data types map already stored, cannot overwrite it!"); }

            _dataTypesMap = dataTypesMap;
            SetDataTypesMapStored(true);
        }

        /// <summary>
        /// Throws until StoreDataTypesMap has run; after that it may return null.
        /// </summary>
        public static DataTypesMap GetDataTypesMap()
        {
            if (!IsDataTypesMapStored) { throw new Exception("Data types map first needs to be stored, then can be read!"); }
            return _dataTypesMap;
        }
        #endregion
    }
}
