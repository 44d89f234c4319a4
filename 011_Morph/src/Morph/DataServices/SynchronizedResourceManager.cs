/*
 * Exposes one process-wide SynchronizedResourceManager holding a worker and timing settings next
 * to a lock object. The static constructor sets a marker in ResourceHelpers, and Instance hands
 * out the shared object only after static initialization has advanced far enough.
 */
using System;
using System.Diagnostics;
using FieldProfiling;
using Morph.FSContracts;
using Microsoft.FSharp;
using Microsoft.FSharp.Core;
using System.Threading;

namespace Morph.DataServices
{
    [Serializable]
    public partial class SynchronizedResourceManager : IDisposable
    {
        internal TimeSpan workerInterval;
        internal int idleCyclesThreshold;
        internal int cleanupAfterCycles;
        internal object lockObject;
        internal ResourceWorker worker;

        internal static SynchronizedResourceManager instance;
        internal static int initState;

        static SynchronizedResourceManager()
        {
            ResourceHelpers.Marker = 0;
            _ = ResourceHelpers.Marker;
        }

        public static SynchronizedResourceManager Instance
        {
            [DebuggerNonUserCode]
            get
            {
                // The volatile read makes progress written by another thread visible. Below state
                // 6, FailStaticInit reports access before initialization finished.
                if (Volatile.Read(ref initState) < 6)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return instance;
            }
        }
    }
}
