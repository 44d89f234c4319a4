using System;
using Morph.DataDrivers.Integrators;

namespace Morph.DataDrivers.Common.Mapping
{
    /// <summary>
    /// Configures the mapping of one entity code of an integrator driver; the finished mapping is
    /// registered with the driver under that code.
    /// </summary>
    public class MappingBuilder
    {
        private readonly object entityCode;
        private readonly IntegratorDriverBase driver;

        public MappingBuilder(object entityCode, IntegratorDriverBase driver)
        {
            this.entityCode = entityCode ?? throw new ArgumentNullException(nameof(entityCode));
            this.driver = driver ?? throw new ArgumentNullException(nameof(driver));
        }
    }
}
