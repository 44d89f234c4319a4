using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
    public partial class ModelServices
    {
        /// <summary>
        /// The tables of a module in the order a run computes them: the dependency walk from a table's last
        /// action lists what an action reads before the action, so a table comes after the tables it reads
        /// from; each table stands once. Tables without actions follow in the module's order.
        /// </summary>
        public static Table[] RunSequence(Module module)
        {
            var sequence = new List<Table>();
            foreach (Table table in module.Tables)
            {
                if (table.Actions.Count == 0)
                {
                    continue;
                }
                ActionNode[] chain = DependencyAnalysis.BuildActionNodes(table.Actions[table.Actions.Count - 1]);
                foreach (ActionBase action in DependencyAnalysis.ActionsFromNodes.Invoke(chain))
                {
                    if (action.Table != null && !sequence.Contains(action.Table))
                    {
                        sequence.Add(action.Table);
                    }
                }
            }
            sequence.AddRange(module.Tables.Where(t => !sequence.Contains(t)));
            return sequence.ToArray();
        }
    }
}
