using System.Collections.Generic;
using MorphCmd.Common.Configuration;

namespace MorphCmd.Common.Services;

public interface IConfigurationValidator
{
    /// <summary>
    /// One message per fault of the configuration; none when it can be used.
    /// </summary>
    IEnumerable<string> CollectValidationErrors(ProgramConfiguration configuration);
}
