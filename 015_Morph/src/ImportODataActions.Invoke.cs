// The Invoke body of the closure declared in ImportODataActions.cs.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.OData;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Threading.Tasks;

static partial class ImportODataActions
{
    partial class DriverDisposer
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
