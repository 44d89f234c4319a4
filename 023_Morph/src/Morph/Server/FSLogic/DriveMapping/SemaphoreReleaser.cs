/*
 * A disposable partial class that keeps the SemaphoreSlim it refers to in one internal field.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using IcedTasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DriveMapping;

[Serializable]
public partial class SemaphoreReleaser : IDisposable
{
    internal SemaphoreSlim semaphore;
}
