/*
 * Collects disposables and disposes them together in reverse order of registration, because the
 * stack enumerates newest first. An exception from one item is swallowed so the rest are still
 * disposed. After Dispose the stack is dropped, so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Model
{
    public class DisposableChain : IDisposable, ICanRegisterForDispose, IDisposableChain
    {
        private Stack<IDisposable> _disposableChain = new Stack<IDisposable>();
        public void RegisterForDispose(IDisposable disposableItem)
        {
            if (disposableItem == null)
            {
                throw new ArgumentNullException(nameof(disposableItem));
            }

            _disposableChain?.Push(disposableItem);
        }

        public void Dispose()
        {
            if (_disposableChain != null)
            {
                foreach (var disposableItem in _disposableChain)
                {
                    try
                    {
                        disposableItem.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }

                _disposableChain.Clear();
                _disposableChain = null;
            }
        }
    }
}
