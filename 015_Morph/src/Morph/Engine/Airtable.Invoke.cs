// The Invoke body of the closure declared in Airtable.cs.
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Ply;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine
{
    static partial class Airtable
    {
        partial class ExportDispose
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
