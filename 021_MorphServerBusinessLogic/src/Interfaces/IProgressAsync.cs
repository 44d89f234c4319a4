using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Contravariant in T, so a reporter of object serves any T.
    /// </summary>
    public interface IProgressAsync<in T>
    {
        /// <param name="value">The value to report.</param>
        /// <returns>The task that awaits this call.</returns>
        Task ReportAsync(T value);
    }
}
