/*
 * Collects disposables on a stack and disposes them together, newest first, ignoring their
 * exceptions. Once disposed, it rejects further registrations.
 */
using System;

namespace Morph.CSContracts.Disposable {

	public class DisposableChain : IDisposable, ICanRegisterForDispose, IDisposableChain {

		private Boolean _disposed = false;
		private System.Collections.Generic.Stack<IDisposable> _disposableChain = new System.Collections.Generic.Stack<IDisposable>();

		public DisposableChain() {
		}
		
		#region public interface IDisposableChain (includes interface IDisposable and ICanRegisterForDispose)
		public void RegisterForDispose(IDisposable disposableItem) {

			if (_disposed) {
				throw new ObjectDisposedException("DisposableChain object is already disposed.");
			}

			if (disposableItem == null) {
				throw new ArgumentNullException(nameof(disposableItem));
			}

			// Dispose enumerates the stack from its top, so items are released in reverse order of
			// registration.
			_disposableChain?.Push(disposableItem);
		}

		/// <summary>
		/// Does the same as RegisterForDispose but returns the item, so an object can be created
		/// and registered in one expression.
		/// </summary>
		public T Register<T>(T disposableItem) where T : class, IDisposable {
			if (_disposed) {
				throw new ObjectDisposedException("DisposableChain object is already disposed.");
			}

			if (disposableItem == null) {
				throw new ArgumentNullException(nameof(disposableItem));
			}

			_disposableChain?.Push(disposableItem);

			return disposableItem;
		}
		
		public void Dispose() {

			if (_disposed) {
				return;
			}

			if (_disposableChain != null) {
				foreach (IDisposable disposableItem in _disposableChain) {
					// A failing Dispose is swallowed so the remaining items are still disposed.
					try {
						disposableItem.Dispose();

					} catch (Exception) {
						// we simply don't care about the errors in attempts to dispose objects
					}
				}

				_disposableChain.Clear();
				_disposableChain = null;

				_disposed = true;
			}
		}

		#endregion

	}
}
