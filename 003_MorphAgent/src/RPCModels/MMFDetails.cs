/*
 * Data contracts: MMFDetails carries a nullable handle string and a file size, and MMFFault
 * carries a message.
 */
using System.Runtime.Serialization;

namespace Morph.Agent.RPCModels
{
	[DataContract]
	public class MMFDetails
	{
		[DataMember]
		public string? Handle { get; set; }

		[DataMember]
		public long FileSize { get; set; }
	}

	[DataContract]
	public class MMFFault
	{
		private string report;

		public MMFFault(string message)
		{
			this.report = message;
		}

		[DataMember]
		public string Message
		{
			// Message reads and writes the same field the constructor sets.
			get { return this.report; }
			set { this.report = value; }
		}
	}
}
