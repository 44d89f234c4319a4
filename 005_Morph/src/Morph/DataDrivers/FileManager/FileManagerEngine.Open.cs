using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager
{
	public partial class FileManagerEngine
	{
		/// <summary>
		/// Opens a new location for GetOrOpenLocation when no open one matched: the location is built
		/// without being kept, given the partition, path and tags the options ask for, and only then
		/// added, saved and announced.
		/// </summary>
		private async Task<ILocation> InternalOpenLocation(LocationType locationType, DataConnectorBase connector, OpenLocationOptions options, bool connectorRequired, CancellationToken token)
		{
			ILocation location = await this.CreateLocationAsync(locationType, connector, connectorRequired, persist: false, token);

			if (!options.UseAnyPartition && !string.IsNullOrWhiteSpace(options.Partition) && location.HasPartitions)
			{
				// The same partition-relative path FindMatchingLocationAsync compares against.
				string path = !options.UseAnyPath && !string.IsNullOrWhiteSpace(options.Path) && options.Path.StartsWith(options.Partition)
					? options.Path.Substring(options.Partition.Length)
					: options.Path;
				await location.ChangePartitionAndPath(new Partition(options.Partition, location.PartitionDisplayName), options.UseAnyPath ? location.Path : path, token);
			}
			else if (!options.UseAnyPath)
			{
				location.Path = options.Path;
			}

			foreach (var tagBuilder in options.GetTagBuilders())
			{
				location.SetTagExplicit(tagBuilder.Key, tagBuilder.Value(location));
			}

			return await this.AddLocationAsync(location, token);
		}
	}
}
