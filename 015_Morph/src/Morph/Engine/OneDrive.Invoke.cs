// The Invoke body of the closure declared in OneDrive.cs.
using System;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers;
using Morph.DataDrivers.OneDrive;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
    static partial class OneDrive
    {
        partial class bfj
        {
            /// <summary>
            /// The finally part of the driver's use block: disposes the driver when there is one.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                if (disposable != null)
                    disposable.Dispose();
                return null;
            }
        }
    }
}
