using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Database.Dispatchers
{
	/// <summary>
	/// Базовый класс для всех синглтон-задач, которые поддерживают отмену.
	/// </summary>
	public abstract class SingletonTaskWithCancellationAbstract(SingletonTaskWithCancellationAbstract[]? dependingTasks = null) : IDisposable
	{
		/// <summary>
		/// Зависящие задачи, которые нужно отменить при отмене текущей задачи.
		/// То есть дочерние.
		/// </summary>
		private readonly SingletonTaskWithCancellationAbstract[]? _DependingTasks = dependingTasks;

		/// <summary>
		/// Object to cancel the current operation.
		/// </summary>
		protected CancellationTokenSource? _Cts;

		/// <summary>
		/// Dispose only cancels this task's own run; depending tasks are not cancelled and must be
		/// disposed by their owner.
		/// </summary>
		public void Dispose()
		{
			Cancel(false);
		}

		/// <summary>
		/// Наиболее универсальная реализация, позволяющая выполнить любой метод.
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="func">Метод, обрабатывающий запрос.
		/// <see cref="CancellationToken" /> будет взят из внутреннего поля и должен быть передан в точках,
		/// где возможна отмена.</param>
		/// <param name="cancelDepending">Отменить зависимые задачи.</param>
		/// <param name="millisecondsDelay">Таймаут отмены выполнения в миллисекундах.</param>
		protected async Task<TResult> _ExecuteInternalAsync<TResult>(
			Func<CancellationToken, Task<TResult>> func, bool cancelDepending, int millisecondsDelay = 0)
		{
			// Cancelling first makes each instance single-flight: a newer call cancels and
			// disposes the previous run's source, so the older awaiter ends cancelled instead of
			// racing the new one.
			Cancel(cancelDepending);
			CancellationTokenSource? ownCts = null;

			try
			{
				// The field is reassigned to this run's source; a later call or Cancel may dispose
				// and null it while this run still awaits, and the using block then disposes it
				// again.
				using (_Cts = ownCts = new CancellationTokenSource())
				{
					var cancellationToken = _Cts.Token;

					if (millisecondsDelay > 0)
					{
						// The delay ignores the token, so a run cancelled during the delay still
						// waits it out before AddCancellation reacts to the cancellation.
						await Task.Delay(millisecondsDelay);
					}
					// код выполнения через лямбду
					return await TaskUtil.AddCancellation(func(cancellationToken), cancellationToken);
				}
			}
			finally
			{
				// The field is cleared only while it still holds this run's source, so a newer
				// run's source stays in place.
				if (_Cts == ownCts)
					_Cts = null;
			}
		}

		/// <summary>
		/// Задача запущена и еще не отменена.
		/// </summary>
		/// <returns></returns>
		public bool IsTaskInProgress()
		{
			// True from the start of a run until it finishes or is cancelled, including the time
			// spent in the delay.
			return _Cts != null;
		}

		/// <summary>
		/// Отменить текущий запрос, если он есть.
		/// </summary>
		/// <param name="cancelDependnig">Отменить зависимые задачи.</param>
		public void Cancel(bool cancelDependnig)
		{
			if (_Cts != null)
			{
				try
				{
					// ReSharper disable once MethodSupportsCancellation
					_Cts.Cancel();
				}
				finally
				{
					_Cts.Dispose();
					_Cts = null;
				}
			}

			// The non-short-circuit & is fine here because a null array only matters when the flag
			// is also true, and && would give the same result.
			if (_DependingTasks != null & cancelDependnig)
			{
				// The flag is passed down unchanged, so cancellation cascades through the whole
				// dependency tree, not just the direct children.
				Array.ForEach(_DependingTasks, task => task.Cancel(cancelDependnig));
			}
		}
	}

	/// <summary>
	/// Задача, которая может быть прервана в процессе выполнения и может вернуть результат.
	/// </summary>
	/// <typeparam name="TResult">Тип результата.</typeparam>
	/// <param name="func">Синхронный или асинхронный метод, который должен быть выполнен с поддержкой возможности отмены.
	/// Чтобы отменить выполнение нужно Cct брать из параметра метода.
	/// Делегат должен запускать внутрянку асинхронно для возможности прерывания.
	/// Отмену задачи нужно проверять где возможно и прокидывать отмену в методы, которые зовет этот метод.</param>
	/// <param name="dependingTasks">Зависимые задачи, которые нужно отменить при отмене текущей задачи.
	/// То есть дочерние.</param>
	/// <exception cref="ArgumentNullException">Не задан обязательный делегат.</exception>
	public class SingletonTaskWithCancellation<TResult>(
		Func<CancellationToken, Task<TResult>> func,
		params SingletonTaskWithCancellationAbstract[] dependingTasks) : SingletonTaskWithCancellationAbstract(dependingTasks)
	{
		/// <summary>
		/// The null check runs during construction, so a missing delegate fails at creation, not at
		/// the first execute.
		/// </summary>
		private readonly Func<CancellationToken, Task<TResult>> taskFactory = func ?? throw new ArgumentNullException(nameof(func));

		/// <summary>
		/// Выполнить задачу.
		/// </summary>
		/// <param name="cancelDepending">Отменить зависимые задачи.</param>
		/// <param name="millisecondsDelay">Таймаут для задачи в миллисекундах,
		/// который нужен для защиты от перебора частых запросов.</param>
		public Task<TResult> ExecuteAsync(bool cancelDepending, int millisecondsDelay = 0)
		{
			return _ExecuteInternalAsync(cancellationToken => taskFactory(cancellationToken), cancelDepending, millisecondsDelay);
		}
	}

	/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}" />
	/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
	public class SingletonTaskWithCancellation<T1, TResult>(
		Func<T1, CancellationToken, Task<TResult>> func,
		params SingletonTaskWithCancellationAbstract[] dependingTasks) : SingletonTaskWithCancellationAbstract(dependingTasks)
	{
		private readonly Func<T1, CancellationToken, Task<TResult>> taskFactory2 = func ?? throw new ArgumentNullException(nameof(func));

		/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}.ExecuteAsync(bool,int)" />
		/// <param name="param">Параметр для делегата <see cref="func" />. </param>
		public Task<TResult> ExecuteAsync(T1 param, bool cancelDepending, int millisecondsDelay = 0)
		{
			return _ExecuteInternalAsync(cancellationToken => taskFactory2(param, cancellationToken), cancelDepending, millisecondsDelay);
		}
	}

	/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}" />
	/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
	/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
	public class SingletonTaskWithCancellation<T1, T2, TResult>(
		Func<T1, T2, CancellationToken, Task<TResult>> func,
		params SingletonTaskWithCancellationAbstract[] dependingTasks) : SingletonTaskWithCancellationAbstract(dependingTasks)
	{
		private readonly Func<T1, T2, CancellationToken, Task<TResult>> taskFactory3 = func ?? throw new ArgumentNullException(nameof(func));

		/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}.ExecuteAsync(bool,int)" />
		/// <param name="param1">Параметр для делегата <see cref="func" />. </param>
		/// <param name="param2">Параметр для делегата <see cref="func" />. </param>
		public Task<TResult> ExecuteAsync(T1 param1, T2 param2, bool cancelDepending, int millisecondsDelay = 0)
		{
			return _ExecuteInternalAsync(cancellationToken => taskFactory3(param1, param2, cancellationToken), cancelDepending, millisecondsDelay);
		}
	}

	/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}" />
	/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
	/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
	/// <typeparam name="T3">Тип третьего параметра метода.</typeparam>
	public class SingletonTaskWithCancellation<T1, T2, T3, TResult>(
		Func<T1, T2, T3, CancellationToken, Task<TResult>> func,
		params SingletonTaskWithCancellationAbstract[] dependingTasks) : SingletonTaskWithCancellationAbstract(dependingTasks)
	{
		private readonly Func<T1, T2, T3, CancellationToken, Task<TResult>> taskFactory4 = func ?? throw new ArgumentNullException(nameof(func));

		/// <inheritdoc cref="SingletonTaskWithCancellation{TResult}.ExecuteAsync(bool,int)" />
		/// <param name="param1">Параметр для делегата <see cref="func" />. </param>
		/// <param name="param2">Параметр для делегата <see cref="func" />. </param>
		/// <param name="param3">Параметр для делегата <see cref="func" />. </param>
		public Task<TResult> ExecuteAsync(T1 param1, T2 param2, T3 param3, bool cancelDepending, int millisecondsDelay = 0)
		{
			return _ExecuteInternalAsync(cancellationToken => taskFactory4(param1, param2, param3, cancellationToken), cancelDepending, millisecondsDelay);
		}
	}
}
