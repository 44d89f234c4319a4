/*
 * Describes the kind of result a run session is expected to produce, as a data-contract hierarchy
 * with Nothing, Table and Scalar cases. The KnownType attributes let DataContractSerializer send
 * and restore any of these subtypes wherever the abstract base type is declared.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Morph.AgentContracts.RPCModels.RunSessions
{
    [DataContract]
    [KnownType(typeof(RunSessionExpectedResultTypeDto.Nothing))]
    [KnownType(typeof(RunSessionExpectedResultTypeDto.Table))]
    [KnownType(typeof(RunSessionExpectedResultTypeDto.Scalar))]
    public abstract class RunSessionExpectedResultTypeDto
    {
        [SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
        protected RunSessionExpectedResultTypeDto()
        {
        }

        /// <summary>
        /// Carries no data; its type alone marks a session that yields no result.
        /// </summary>
        [DataContract]
        public sealed class Nothing : RunSessionExpectedResultTypeDto
        {
            public Nothing()
            {
            }
        }

        [DataContract]
        public sealed class Table : RunSessionExpectedResultTypeDto
        {
            [DataMember(Name = "TableName")] public string TableName { get; set; }

            /// <summary>
            /// DataContractSerializer does not run this constructor when deserializing; TableName
            /// is filled from the serialized data member.
            /// </summary>
            public Table(string tableName)
            {
                TableName = tableName;
            }
        }

        [DataContract]
        public sealed class Scalar : RunSessionExpectedResultTypeDto
        {
            /// <summary>
            /// Scalar also serializes its name under the TableName member name, so only the subtype
            /// tells it apart from Table.
            /// </summary>
            [DataMember(Name = "TableName")] public string TableName { get; set; }

            public Scalar(string tableName)
            {
                TableName = tableName;
            }
        }
    }
}
