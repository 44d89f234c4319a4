/*
 * Adapts ChartViewBase to the Chart type: the constructor passes the type's name to OnConstructor,
 * and GetChart returns whatever object GetObject yields from the base class.
 */
using Morph.CSContracts;

namespace Editors
{
    internal sealed class ChartProvider : ChartViewBase<Chart>
    {
        //---------------------------------------------------------------------------------------------
        public ChartProvider()
        {
            this.OnConstructor(nameof(Chart));
        }
        //---------------------------------------------------------------------------------------------
        public Chart GetChart()
        {
            return this.GetObject();
        }
        //---------------------------------------------------------------------------------------------
    }
}
