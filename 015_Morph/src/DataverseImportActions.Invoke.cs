// The Invoke body of the closure declared in DataverseImportActions.cs.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.MicrosoftDataverse;
using Morph.Engine;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

static partial class DataverseImportActions
{
    partial class DriverDisposer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }
}
