using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
    public partial class ModelServices
    {
        /// <summary>
        /// The tables of a module in the order a run computes them: a table comes after the tables it reads
        /// from (a derived table's source, a two-input action's second table), read before it in turn; each
        /// table stands once, and a table met again while its sources are walked (a cycle) is not walked twice.
        /// Tables without actions follow in the module's order.
        /// </summary>
        public static Table[] RunSequence(Module module)
        {
            var sequence = new List<Table>();
            var entered = new HashSet<Table>();
            foreach (Table table in module.Tables)
            {
                if (table.Actions.Count > 0)
                {
                    AddAfterSources(table, sequence, entered);
                }
            }
            sequence.AddRange(module.Tables.Where(t => !sequence.Contains(t)));
            return sequence.ToArray();
        }

        private static void AddAfterSources(Table table, List<Table> sequence, HashSet<Table> entered)
        {
            if (table == null || !entered.Add(table))
            {
                return;
            }
            foreach (ActionBase action in table.Actions)
            {
                ModelMetaDataset source = action.IsDerived ? action.FirstInput : action.InputCount == 2 ? action.SecondInput : null;
                AddAfterSources(source?.Table, sequence, entered);
            }
            sequence.Add(table);
        }
    }
}
