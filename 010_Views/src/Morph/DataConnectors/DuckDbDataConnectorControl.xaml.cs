/*
 * Specializes the generic connector editor with the DuckDB file connection panel.
 */
using System.Windows;

namespace Morph.DataConnectors
{
    internal class DuckDbDataConnectorControl : DataConnectorEditor2<DuckDbConnectionControl>
    {
        public DuckDbDataConnectorControl()
            : base(true)
        {
        }
    }
}
