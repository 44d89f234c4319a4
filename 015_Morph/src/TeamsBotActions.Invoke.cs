// The Invoke body of the closure declared in TeamsBotActions.cs.
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.TeamsBot;
using Morph.Engine;
using Morph.Engine.Types;
using Ply;

static partial class TeamsBotActions
{
    partial class DriverFinalizer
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
