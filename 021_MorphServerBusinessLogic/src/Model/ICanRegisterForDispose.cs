/*
 * Lets code hand over a disposable for another object to dispose.
 */
using System;

namespace Morph.Server.BusinessLogic.Model
{
    public interface ICanRegisterForDispose
    {
        void RegisterForDispose(IDisposable disposableItem);
    }
}
