/*
 * Carries what one table publish needs: the data stream, its table name, its column and row
 * counts, and the run session it belongs to.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Model
{
    internal class PublishDataSetContext
    {
        public Stream Stream { get; set; }
        public string TableName { get; set; }
        public int Cols { get; set; }
        public int Rows { get; set; }

        public RunSessionContext RunSessionContext { get; set; }
    }
}
