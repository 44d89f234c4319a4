/*
 * Wraps a model-object page whose object is returned as a Chart under the type name "Chart".
 */
using Morph.CSContracts;

namespace AnalysisPanel
{
    internal sealed class ChartReportPage : ModelObjectPage<Chart>
    {
        public ChartReportPage()
        {
            this.SetModelObjectTypeName("Chart");
        }

        public Chart GetChart()
        {
            return this.GetModelObject();
        }
    }
}
