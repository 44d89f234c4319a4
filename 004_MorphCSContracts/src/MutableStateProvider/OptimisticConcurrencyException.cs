/*
 * Exception signalling a failed optimistic concurrency check, with a fixed message.
 */
using Morph.CSContracts.MutableStateProvider;

namespace Morph.CSContracts.MutableStateProvider
{
    public class OptimisticConcurrencyException : MutableStateException
    {
        public OptimisticConcurrencyException() : base(@"Optimistic concurrency failure")
        {
        }
    }
}
