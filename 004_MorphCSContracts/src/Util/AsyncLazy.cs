using System.Runtime.CompilerServices;


namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The AsyncLazy can be called from multiple threads. This class is intended to be used
    /// if a variable is shared.
    /// </summary>
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        /// <summary>
        /// StartNew runs the factory on the thread pool, so a slow synchronous factory never blocks
        /// the first awaiter.
        /// </summary>
        public AsyncLazy(
            Func<T> valueFactory
        ) :
            base(() =>
                 Task.Factory.StartNew(valueFactory)
            )
        {}

        /// <summary>
        /// Unwrap turns the nested task into one that completes when the factory's own task does.
        /// </summary>
        public AsyncLazy(
            Func<Task<T>> taskFactory
        ) :
            base(() =>
                     Task.Factory.StartNew(taskFactory).Unwrap()
            )
        {}


        /// <summary>
        /// Lets the instance be awaited directly; the first await starts the factory.
        /// </summary>
        public TaskAwaiter<T> GetAwaiter()
        {
            return Value.GetAwaiter();
        }
    }
}
