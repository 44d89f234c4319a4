using Morph.DataServices;
using System.Data.Common;

namespace Morph.CSContracts.DataConnectors.DataReaders
{
}
