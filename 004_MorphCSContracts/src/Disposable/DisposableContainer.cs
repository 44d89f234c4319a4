/*
 * Holds an object. When disposed, it runs an optional callback on that object and then disposes an
 * optional chain, each at most once.
 */
using System;

namespace Morph.CSContracts.Disposable {

	public class DisposableContainer<T> : IDisposable where T : class {
				
		public DisposableContainer(T obj, Action<T> onDispose, IDisposableChain disposableChain) {

			this._onDispose = onDispose;
			this._disposableChain = disposableChain;
			this._obj = obj;
		}

		public DisposableContainer(T obj, IDisposableChain disposableChain) : this(obj, null, disposableChain) {
		}
		
		public T Obj => _obj;

		public void Dispose() {

			if (_onDispose != null) {
				_onDispose(Obj);
				// Clearing each field after use makes repeated Dispose calls do nothing.
				_onDispose = null;
			}

			if (_disposableChain != null) {
				_disposableChain.Dispose();
				_disposableChain = null;
			}
		}
		
		private Action<T> _onDispose;
		private IDisposableChain _disposableChain;
		private readonly T _obj;
	}
}
