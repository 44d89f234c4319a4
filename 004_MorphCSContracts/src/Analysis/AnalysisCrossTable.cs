/*
 * A named analysis object that carries a cross-table core and passes it through the base object's
 * persistence and copying. Read and Save hand the same element first to the base and then to the
 * core, so name, note and core data share one element.
 */
using Morph.CSContracts.CrossTables;
using System.Xml.Linq;

namespace Morph.CSContracts.Analysis
{
    public class AnalysisCrossTable : AnalysisObject
    {
        public const string MiniHelp = "Dynamic pivot table.";

        CrossTableCore coreValue = new CrossTableCore();

        public AnalysisCrossTable() { }

        public CrossTableCore Core
        {
            get { return coreValue; }
            set { coreValue = value; }
        }

        public override string TypeName { get { return "CrossTable"; } }


        public override void Read(XElement data)
        {
            base.Read(data);
            Core.Read(data);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            Core.Save(result);
            return result;
        }

        public override AnalysisObject Clone()
        {
            // Clone<T> copies only name and note, so the core is cloned separately and the copy
            // shares no core with this object.
            var result = Clone<AnalysisCrossTable>();
            result.Core = Core.Clone();
            return result;
        }
    }
}
