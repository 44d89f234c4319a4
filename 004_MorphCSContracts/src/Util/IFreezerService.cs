/*
 * Freezes a space for a given scope until a time; Wait and WaitAsync are called with a space name
 * and a cancellation token.
 */
namespace Morph.CSContracts.Util
{
    public interface IFreezerService
    {
        Task WaitAsync(string spaceName, CancellationToken token);

        void Wait(string spaceName, CancellationToken token);

        void Freeze(string spaceName, object scope, DateTime till);

        void Unfreeze(string spaceName, object scope);
    }
}
