// The Invoke body of the closure declared in analysis.Misc_AzureBlobStorageCommandAction.fs.cs.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.FSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.Engine;
using Morph.Engine.Types;

static partial class AzureBlobStorageActions
{
    partial class AzureBlobStorageDriverDisposer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar) {
          if (Driver != null)
            Driver.Dispose();
          return null;
        }
    }
}
