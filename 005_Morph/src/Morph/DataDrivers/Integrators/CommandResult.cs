using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>What a command of an API driver gives back: a dataset (a report, or the input passed on) and warnings.</summary>
    public class CommandResult
    {
        public CommandResult(Dataset dataset, IEnumerable<string> warnings)
        {
            Dataset = dataset ?? new Dataset();
            Warnings = warnings?.ToArray() ?? Array.Empty<string>();
        }

        public Dataset Dataset { get; }

        public string[] Warnings { get; private set; }

        /// <summary>Adds a warning after the ones given.</summary>
        public void AddWarning(string warning) => Warnings = Warnings.Append(warning).ToArray();

        /// <summary>No dataset and no warnings.</summary>
        public static CommandResult Empty => new CommandResult(new Dataset(), null);

        /// <summary>No dataset, the given warnings.</summary>
        public static CommandResult EmptyWithWarnings(params string[] warnings) => new CommandResult(new Dataset(), warnings);

        /// <summary>The columns of the dataset with no rows.</summary>
        public static CommandResult OnlyHeaders(Dataset dataset)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }
            return new CommandResult(new Dataset(dataset.Fields.Select(f => new Field(f, ConstantColumn.empty))), null);
        }
    }
}
