/*
 * A disposable that also accepts further items to dispose with it.
 */
using System;

namespace Morph.Server.BusinessLogic.Model
{
    public interface IDisposableChain : IDisposable
    {
        void RegisterForDispose(IDisposable disposableItem);
    }
}
