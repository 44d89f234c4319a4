using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Engine.Services;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Utils;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.Engine
{
    internal static partial class ExportDb
    {
        /// <summary>
        /// Runs the bulk export step.
        /// </summary>
        internal static Task<ActionResult> bulkExportDbCSharpTask(EvaluationContext context, BulkExportDbAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyAction = new onBulkExportDbAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run(plyAction);
            if (vt.IsCompletedSuccessfully) {
                Task<ActionResult> completedTask = Task.FromResult(vt.Result);
                return completedTask; 
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Closure for the bulk export step.
        /// </summary>
        [Serializable]
        internal sealed class onBulkExportDbAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public EvaluationContext context;
            public BulkExportDbAction action;

            [DebuggerNonUserCode()]
            internal onBulkExportDbAction(EvaluationContext context, BulkExportDbAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        /// <summary>
        /// Continuation that receives the messages returned by the bulk export.
        /// </summary>
        [Serializable]
        internal sealed class onBulkExportActionAwait :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public BulkExportDbAction action;
            public System.Runtime.CompilerServices.TaskAwaiter<string[]> awt;

            [DebuggerNonUserCode()]
            internal onBulkExportActionAwait(BulkExportDbAction action, System.Runtime.CompilerServices.TaskAwaiter<string[]> awt)
            {
                this.action = action;
                this.awt = awt;
            }
        }
    }
}
