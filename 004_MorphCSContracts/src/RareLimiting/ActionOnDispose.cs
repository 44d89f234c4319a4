/*
 * Wraps an optional callback in an IDisposable so that leaving a using block runs it. Dispose
 * invokes the callback through OptionExt.MatchSome when one is present. Once a call completes, the
 * object is marked disposed and later calls return at once.
 */
using System;

using Microsoft.FSharp.Core;

using Morph.CSContracts.Logging;
using Morph.FSContracts;

namespace Morph.CSContracts.RareLimiting
{
    public class ActionOnDispose : IDisposable
    {
        public ActionOnDispose(FSharpOption<System.Action> action)
        {
            this._action = action;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    Morph.FSContracts.OptionExt.MatchSome<System.Action>(this._action, new Action<System.Action>(delegate (System.Action callback)
                    {
                        callback();
                    }));
                }
                finally
                {
                    // Clearing in finally drops the delegate reference even if the callback
                    // throws.
                    this._action = null;
                }
            }
            this._disposed = true;
        }
        public void Dispose()
        {
            this.Dispose(true);
        }
        private FSharpOption<System.Action> _action;
        private bool _disposed;
    }
}
