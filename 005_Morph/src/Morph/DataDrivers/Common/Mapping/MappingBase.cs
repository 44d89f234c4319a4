using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;

namespace Morph.DataDrivers.Common.Mapping
{
    /// <summary>
    /// The mapping an integrator driver keeps for one entity code: reads every entity of that kind and
    /// projects it into fields.
    /// </summary>
    public abstract class MappingBase
    {
        /// <summary>
        /// Decides by name whether a column goes into the result.
        /// </summary>
        public delegate bool CustomColumnFilter(string columnName);

        /// <summary>
        /// Requests all pages (at most <paramref name="totalLimit"/> entities when given) and returns the
        /// columns the filter keeps.
        /// </summary>
        public abstract Task<Field[]> GetAndProjectAllEntities(QueryArgs queryArgs, int? totalLimit, CustomColumnFilter customColumnFilter, CancellationToken token);
    }
}
