/*
 * Retries a synchronous or asynchronous action through a fluent builder whose interfaces fix the
 * order of configuration: WithMaxRetries, then an interval choice, then a retry predicate,
 * optionally ThrowOnFailure, then one action, then Run. Every step stores its setting on the same
 * mutable instance and returns that instance cast to the next interface, so one configured object
 * is both builder and runner. Run calls the action until it succeeds, an exception fails the
 * predicate, or the retry budget is spent. Between attempts it sleeps or delays for the time the
 * interval selector gives for the retry number.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util;

public class GenericRetryHelper : GenericRetryHelper.IRetryHelperBuilder, GenericRetryHelper.IRetryHelperInvtervalBuilder,
    GenericRetryHelper.IRetryPredicateBuilder, GenericRetryHelper.ISyncActionRunner, GenericRetryHelper.IAsyncActionRunner
{
    private Action action;
    private Func<Task> actionAsync;

    /// <summary>
    /// Defaults used until the builder steps replace them: no exception is retried, three retries
    /// are allowed, one second passes between attempts, and failure after the last retry is
    /// reported as false.
    /// </summary>
    private Func<Exception, bool> retryPredicate = _ => false;
    private int retryCount = 3;
    private Func<int, TimeSpan> retryIntervalSelector = (_) => TimeSpan.FromSeconds(1);
    private bool throwOnFailure = false;

    /// <summary>
    /// Random is not thread-safe, so this shared instance is only read under a lock on itself.
    /// </summary>
    private static readonly Random CommonRandomGenerator = new Random();  // Save from having many objects with the same time seed

    public static IRetryHelperInvtervalBuilder WithMaxRetries(int maxRetries) =>
        new GenericRetryHelper() { retryCount = maxRetries };

    #region IRetryHelperInvtervalBuilder

    IRetryPredicateBuilder IRetryHelperInvtervalBuilder.WithRetryIntervalSelector(Func<int, TimeSpan> retryIntervalSelector)
    {
        this.retryIntervalSelector = retryIntervalSelector;
        return this;
    }

    IRetryPredicateBuilder IRetryHelperInvtervalBuilder.WithRandomRetryIntervalSelector(int minimumTime, int variance)
    {
        // Random.Next excludes its upper bound, so the delay falls in [minimumTime, minimumTime +
        // variance) milliseconds. With 200 and 100 it is 200 to 299 ms, whatever retry number is
        // passed.
        retryIntervalSelector = (_) => { lock (CommonRandomGenerator) { return TimeSpan.FromMilliseconds(minimumTime + CommonRandomGenerator.Next(0, variance)); } };
        return this;
    }

    #endregion

    #region IRetryHelperBuilder

    IRetryHelperBuilder IRetryHelperBuilder.ThrowOnFailure()
    {
        this.throwOnFailure = true;
        return this;
    }

    #endregion

    #region IRetryPredicateBuilder

    public IRetryHelperBuilder RetryOnAnyException()
    {
        retryPredicate = (_) => true;
        return this;
    }

    public IRetryHelperBuilder RetryOnlyOn<TException>() where TException : Exception
    {
        retryPredicate = (exception) => exception is TException;
        return this;
    }

    public IRetryHelperBuilder RetryIf<TException>(Func<TException, bool> predicate) where TException : Exception
    {
        // The type test comes first, so the caller's predicate only ever sees exceptions that are
        // already TException.
        retryPredicate = (exception) => exception is TException && predicate((TException)exception);
        return this;
    }

    #endregion

    #region IRetryPredicateBuilder

    IRetryHelperBuilder IRetryPredicateBuilder.RetryOnAnyException() =>
        RetryOnAnyException();

    IRetryHelperBuilder IRetryPredicateBuilder.RetryOnlyOn<TException>() =>
        RetryOnlyOn<TException>();

    IRetryHelperBuilder IRetryPredicateBuilder.RetryIf<TException>(Func<TException, bool> predicate) =>
        RetryIf<TException>(predicate);

    #endregion

    #region IRetryHelperBuilder

    ISyncActionRunner IRetryHelperBuilder.ForSyncAction(Action action)
    {
        // An instance holds one action; asking for the other kind after one is set throws.
        if (actionAsync != null)
        {
            throw new InvalidOperationException("Already specified action in IRetryHelperBuilder");
        }

        this.action = action;
        return this;
    }
    IAsyncActionRunner IRetryHelperBuilder.ForAsyncAction(Func<Task> action)
    {
        if (this.action != null)
        {
            throw new InvalidOperationException("Already specified action in IRetryHelperBuilder");
        }

        this.actionAsync = action;
        return this;
    }

    #endregion

    public bool Run()
    {
        int tryCount = 0;
        while(true)
        {
            try
            {
                action();
                return true;
            }
            catch(Exception ex)
            {
                // Exceptions the predicate rejects are rethrown at once, keeping their stack
                // trace, whatever ThrowOnFailure says.
                if(!retryPredicate(ex))
                {
                    throw;
                }

                // The first call is not counted, so with the default of 3 the action runs up to
                // four times. Failures at tryCount 0, 1 and 2 wait for intervals 1, 2 and 3, and
                // the fourth failure ends here.
                if(tryCount >= retryCount)
                {
                    if(throwOnFailure)
                    {
                        throw;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    ++tryCount;
                    Thread.Sleep(retryIntervalSelector(tryCount));
                }
            }
        }
    }

    /// <summary>
    /// Same loop as Run, except that the action is awaited and the wait uses Task.Delay. The token
    /// only affects that wait, and cancelling it makes the delay throw out of this method rather
    /// than retry.
    /// </summary>
    async Task<bool> IAsyncActionRunner.Run(CancellationToken token)
    {
        int tryCount = 0;

        while(true)
        {
            try
            {
                await actionAsync();
                return true;
            }
            catch(Exception ex)
            {
                if (!retryPredicate(ex))
                {
                    throw;
                }

                if(tryCount >= retryCount)
                {
                    if(throwOnFailure)
                    {
                        throw;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    ++tryCount;
                    await Task.Delay(retryIntervalSelector(tryCount), token);
                }
            }
        }
    }

    #region Interfaces

    #region IRetryHelperInvtervalBuilder

    public interface IRetryHelperInvtervalBuilder
    {
        public IRetryPredicateBuilder WithRetryIntervalSelector(Func<int, TimeSpan> retryIntervalSelector);
        public IRetryPredicateBuilder WithRandomRetryIntervalSelector(int minimumTime, int variance);
    }

    #endregion

    #region IRetryPredicateBuilder

    public interface IRetryPredicateBuilder
    {
        public IRetryHelperBuilder RetryOnAnyException();
        public IRetryHelperBuilder RetryOnlyOn<TException>() where TException : Exception;
        public IRetryHelperBuilder RetryIf<TException>(Func<TException, bool> predicate) where TException : Exception;

    }

    #endregion

    #region IRetryHelperBuilder

    public interface IRetryHelperBuilder
    {
        IRetryHelperBuilder ThrowOnFailure();

        ISyncActionRunner ForSyncAction(Action action);
        IAsyncActionRunner ForAsyncAction(Func<Task> action);
    }

    #endregion

    #region IActionRunner

    public interface ISyncActionRunner
    {
        bool Run();
    }

    public interface IAsyncActionRunner
    {
        Task<bool> Run(CancellationToken token);
    }

    #endregion

    #endregion
}
